/*
 * Runs a lamp wagon that burns wood blocks held as children, one block at a time. Attach is the
 * update step. It advances burnTimer, destroys the block that finished burning and picks the next
 * child block. While a block burns, it advances lightTimer, and each time lightTimer expires it
 * spawns effect sprites on raised tiles in a circle around the wagon. Draw adds a light whose
 * radius grows with the boosted level. Stop stacks the held blocks with the burning one at the
 * bottom. The burning block and the burn timer are replicated through fuelSync and LampSprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using Interop2;

namespace Wagons
{
	public class LightWagon : WagonBase, IStatisticsRecorder
	{
		protected Sender LampSprite;
		Sender fuelSync;
		/// <summary>
		/// The block that is burning now; it stays a child until its burn time runs out.
		/// </summary>
		MaterialBlock fuel;
		/// <summary>
		/// Set by Record when it receives a non-null item, and read by CanRecord.
		/// </summary>
		bool hasLampTarget;
		public FadeTransition GlowEffect;

		public override void Serialize(ref LqBuffer state)
		{
			state.PushAll(LampSprite, fuelSync, upgradeSync, slotSync, indexSync, burnSync, damageSync,
				PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion,
				updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier,
				(Sender) Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Light;
		}

		MaterialBlock Fuel
		{
			get { return fuel; }
			set
			{
				// Only a real change writes the field and touches fuelSync, so assigning the same
				// block again does nothing.
				if (fuel != value)
				{
					fuel = value;
					fuelSync.Remove(this);
				}
			}
		}

		public override float GetFillRatio(MaterialBlock.MaterialKind kind)
		{
			if (kind == MaterialBlock.MaterialKind.Wood)
				return (float) Children.Count / Capacity;
			return 1f;
		}

		public bool CanRecord(SceneObject item)
		{
			return hasLampTarget && item != Fuel;
		}

		public void Record(SceneObject item)
		{
			hasLampTarget = item != null;
		}

		float RadiusForLevel(int level)
		{
			// Radius grows linearly: level 0 gives 10 and level 1 gives 16.
			return 10f + level * 6f;
		}

		float LightRadius
		{
			get { return RadiusForLevel(GetBoostedLevel()); }
		}

		int Capacity
		{
			// Three slots at boosted level 0 and four at boosted level 1.
			get { return 3 + GetBoostedLevel(); }
		}

		MaterialBlock FirstFuel
		{
			get { return FindChild<MaterialBlock>(); }
		}

		public override string FormatDescription(string format)
		{
			// Consecutive levels always differ by 6 under RadiusForLevel, so the text receives
			// "6".
			float gain = RadiusForLevel(GetBoostedLevel()) - RadiusForLevel(GetBoostedLevel() - 1);
			return string.Format(format, gain.ToString("0"));
		}

		public override List<Pair<string, string>> GetStats()
		{
			List<Pair<string, string>> stats = new List<Pair<string, string>>();
			// The base radius "10" is paired with the gain of the current unboosted level, for
			// example "+6" at level 1.
			stats.Add(PairFactory.Create<string, string>(RadiusForLevel(0).ToString(),
				"+" + (RadiusForLevel(GetLevel()) - RadiusForLevel(0)).ToString()));
			stats.Add(PairFactory.Create<string, string>("Emoji/Wood", null));
			return stats;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Exposing the burn timer's sampler lets Serialize replicate burn progress with the
			// wagon.
			LampSprite = burnTimer.Sampler;
			fuelSync = NetSerializers.CreateSender<MaterialBlock>(Priority.High, wagon => (wagon as LightWagon).Fuel,
				(wagon, value) => (wagon as LightWagon).Fuel = value, FindById);
		}

		/// <summary>
		/// Seconds each wood block burns once it becomes the fuel.
		/// </summary>
		float burnTime = 20f;

		/// <summary>
		/// Interval between light pulses; it starts in the constructor and restarts after each
		/// pulse.
		/// </summary>
		Countdown lightTimer = new Countdown(10f, Priority.Low, null, false);

		/// <summary>
		/// The initial duration is replaced by burnTime on every Restart.
		/// </summary>
		Countdown burnTimer = new Countdown(1f, Priority.Low, null, false);

		/// <summary>
		/// Base position for the block stack laid out in Stop; each block is raised by the heights
		/// of the blocks below it.
		/// </summary>
		Vector3 stackOffset = new Vector3(-0.3375f, 0f, 0.7f);

		protected Vector3 GlowOffset = new Vector3(0f, 0f, 1.6f);

		public LightWagon()
			: base("LightWagon_1", 1.6f, 0.75f, Switch.On)
		{
			labelAnchor = new Vector3(0f, 0f, 0.775f);
			MaxLevel = 1;

			lightTimer.Start();
		}

		protected override void AttachSprite()
		{
			base.AttachSprite();
			GlowEffect = LabelFactory.CreateEmojiLabel("Wood");
			// offset up
			GlowEffect.BaseOffset = GlowOffset;
			Attach(GlowEffect);
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			// The level is clamped to a model suffix of 1 or 2: level 0 loads LightWagon_1, and
			// level 1 or above loads LightWagon_2.
			int newLevel = GetLevel() + 1;
			if (newLevel >= 2)
				newLevel = 2;
			if (newLevel <= 1)
				newLevel = 1;
			renderState = GetPrimaryService().LoadModel("LightWagon_" + newLevel.ToString());
		}

		public override bool CanTake(SceneObject item)
		{
			MaterialBlock block;
			// Only wood blocks are accepted, and only while the child count is below Capacity.
			return ObjectLookup.TryCast<MaterialBlock, SceneObject>(item, out block)
				&& block.GetKind() == MaterialBlock.MaterialKind.Wood && Children.Count < Capacity;
		}

		public override bool CanAcceptKind(MaterialBlock.MaterialKind kind)
		{
			return kind == MaterialBlock.MaterialKind.Wood && Children.Count < Capacity;
		}

		public override bool TryLink(SceneObject item, bool mustManuallyBeAccepted)
		{
			if (base.TryLink(item, mustManuallyBeAccepted))
				return true;

			if (CanTake(item) && !IsBlocked())
			{
				// With manual acceptance the call only reports that the item fits; otherwise the
				// block is stopped and reparented, so it counts toward Capacity.
				if (!mustManuallyBeAccepted)
				{
					item.SetVelocity(Vector3.Zero);
					item.Parent = this;
				}
				return true;
			}

			return false;
		}

		public override SceneObject PickAt(Vector3 position)
		{
			if (IsBlocked())
				return null;

			// With one child or fewer nothing is offered, so a lone block cannot be taken.
			if (GetChildren<SceneObject>().Count() <= 1)
				return null;

			foreach (SceneObject item in GetChildren<SceneObject>())
			{
				// Returns the first child that is not the burning block.
				if (item != Fuel)
					return item;
			}

			return null;
		}

		public override void Attach(UpdateContext state)
		{
			if (GameContext.EnableReplays)
				return;

			base.Attach(state);

			if (!IsBlocked() && !IsInZoomArea)
			{
				burnTimer.ApplyState(state);

				// The spent block is destroyed before the next child is chosen in the same update,
				// so burning continues without a pause while wood remains.
				if (burnTimer.IsExpired)
				{
					burnTimer.Stop();

					if (Fuel != null)
					{
						Fuel.Destroy(true);
						Fuel = null;
					}
				}

				if (Fuel == null)
				{
					Fuel = FindChild<MaterialBlock>();
					if (Fuel != null)
					{
						burnTimer.Restart(burnTime);
					}
				}

				if (burnTimer.IsRunning)
				{
					lightTimer.ApplyState(state);

					// A boosted wagon applies the update state to lightTimer a second time, so its
					// pulses come sooner.
					if (IsBoosted())
						lightTimer.ApplyState(state);

					if (lightTimer.IsExpired)
					{
						LightUpSurroundings(state);
						lightTimer.Start();
					}
				}
			}
		}

		void LightUpSurroundings(UpdateContext state)
		{
			// Tile radius is 70% of the light radius, rounded: 10 becomes 7, and 16 becomes 11.2,
			// which rounds to 11.
			int radius = (int) Math.Round(0.7f * LightRadius);
			// Scans a 2r by 2r square with offsets from -r to r-1 and keeps only cells strictly
			// inside the circle.
			for (int j = 0; j < 2 * radius; ++j)
			for (int k = 0; k < 2 * radius; ++k)
			{
				GridPoint2 center = TrackMap.ToTile(WorldPosition);
				int dx = j - radius;
				int dy = k - radius;
				if (dx * dx + dy * dy < radius * radius)
				{
					int x = center.X + dx;
					int y = center.Y + dy;
					// Only cells whose tile height is above zero receive an effect sprite.
					if (state.Input.GetTileAtCell(x, y).Height > 0f)
					{
						AddChild(new EffectSprite((GridPoint2) PairFactory.Create<int, int>(x, y), false));
					}
				}
			}
		}

		public override void Draw(Blueprint blueprint, float intensity)
		{
			if (!IsBlocked() && FirstFuel != null)
			{
				if (Settled || !base.IsWrecked())
				{
					// When only one child is left and less than 5 seconds remain, sin(t*250) is
					// mapped from [-1,1] to [0,1] to make the light flicker.
					if (Children.Count == 1 && burnTimer.Remaining < 5f)
					{
						intensity *= ((float) Math.Sin(blueprint.GetTime() * 250f) + 1f) / 2f;
					}

					blueprint.AddLight(Position2, 0f, LightRadius, intensity);
					return;
				}
			}
			else
			{
				// The base drawing is used only when the wagon is blocked or holds no block.
				base.Draw(blueprint, intensity);
			}
		}

		public override void Stop()
		{
			base.Stop();

			Vector3 offset = stackOffset;

			// The burning block is placed first, at the bottom, and the offset rises by its
			// height.
			if (Fuel != null && Children.Contains(Fuel))
			{
				Fuel.Position2 = offset;
				offset += new Vector3(0f, 0f, Fuel.RenderState.GetHeight());
			}

			foreach (MaterialBlock block in GetChildren<MaterialBlock>())
			{
				block.RenderState.Play(AnimationData.Type.Idle);
				if (block != Fuel)
				{
					block.Position2 = offset;
					offset += new Vector3(0f, 0f, block.RenderState.GetHeight());
				}
			}
			Frozen();

			if (GlowEffect != null)
			{
				GlowEffect.RequestClose();
				GlowEffect = null;
			}
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();

			if (GlowEffect != null)
			{
				GlowEffect.Destroy(false);
				GlowEffect = null;
			}

			// A copy is iterated so the loop does not depend on Children staying unchanged while
			// children are destroyed.
			foreach (IMovable child in new List<IMovable>(Children))
				((Context) child).Destroy(false);
		}
	}
}
