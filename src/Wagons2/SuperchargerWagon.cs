/*
 * Holds up to maxCargo stone blocks as children and consumes them one at a time. Attach picks a
 * child as the held block, runs superchargeTimer for superchargeDuration, then destroys that block
 * and picks the next. While any block is carried, UpdateVisuals plays the supercharge animation
 * and looped sound. The held block is replicated through heldCargoNotifier, whose getter and
 * setter go through GetHeldCargo and SetHeldCargo. ArrangeCargo stacks the held block at the
 * bottom and the rest above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Wagons2
{
	public class SuperchargerWagon : WagonBase, IStatisticsRecorder
	{
		public SuperchargerWagon() : base("SuperchargerWagon_1", 1.6f, 0.75f, Switch.On)
		{
			this.renderState.Play(AnimationData.Type.Idle);
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.timerNotifier, this.heldCargoNotifier, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override float GetFillRatio(MaterialBlock.MaterialKind kind)
		{
			if (kind == MaterialBlock.MaterialKind.Stone)
			{
				// Stone fill is the child count over maxCargo, so 2 children out of 3 give about
				// 0.67. Every other kind reports full.
				return (float)this.Children.Count / this.maxCargo;
			}
			return 1f;
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Supercharger;
		}

		private MaterialBlock GetHeldCargo()
		{
			return this.heldCargo;
		}

		private void SetHeldCargo(MaterialBlock cargo)
		{
			// Only a real change reaches the notifier, so setting the same block again does
			// nothing.
			if (this.heldCargo != cargo)
			{
				this.heldCargo = cargo;
				this.heldCargoNotifier.Remove(this);
			}
		}

		public bool CanRecord(SceneObject target)
		{
			// True only after Record was given a non-null target, and never for the block
			// currently being consumed.
			return this.hasLinkedTarget && target != this.GetHeldCargo();
		}

		public void Record(SceneObject target)
		{
			// Only whether the target is null is kept; the target itself is not stored.
			this.hasLinkedTarget = (target != null);
		}

		public override bool CanTake(SceneObject target)
		{
			MaterialBlock block;
			// Accepts only stone blocks and only while fewer than maxCargo children are attached.
			// At 3 children with the default maxCargo, it refuses.
			return ObjectLookup.TryCast<MaterialBlock, SceneObject>(target, out block) && block.GetKind() == MaterialBlock.MaterialKind.Stone && this.Children.Count < this.maxCargo;
		}

		public override bool CanAcceptKind(MaterialBlock.MaterialKind kind)
		{
			return kind == MaterialBlock.MaterialKind.Stone && this.Children.Count < this.maxCargo;
		}

		private MaterialBlock GetFirstCargo()
		{
			return this.FindChild<MaterialBlock>();
		}

		public override string FormatDescription(string format)
		{
			return string.Format(format, 1);
		}

		public override List<Pair<string, string>> GetStats()
		{
			return new List<Pair<string, string>>
			{
				PairFactory.Create<string, string>("1", "+" + this.GetLevel().ToString()),
				PairFactory.Create<string, string>("Emoji/Iron", null)
			};
		}

		public override void Initialize()
		{
			base.Initialize();
			this.timerNotifier = this.superchargeTimer.Sampler;
			// The sender reads and writes through GetHeldCargo and SetHeldCargo, so a replicated
			// value goes through the same change check as a local one.
			this.heldCargoNotifier = NetSerializers.CreateSender<MaterialBlock>(Priority.High, (Context entity) => (entity as SuperchargerWagon).GetHeldCargo(), delegate(Context entity, MaterialBlock value)
			{
				(entity as SuperchargerWagon).SetHeldCargo(value);
			}, new Func<int, Context>(this.FindById));
		}

		protected override void AttachSprite()
		{
			base.AttachSprite();
			this.ironRecipe = LabelFactory.CreateEmojiLabel("Iron");
			// Places the iron label recipeOffset above the wagon, 1.6 up.
			this.ironRecipe.BaseOffset = this.recipeOffset;
			this.Attach(this.ironRecipe);
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			// Clamps GetLevel() + 1 into 1..3 when choosing the model, for example level 0 gives
			// "SuperchargerWagon_1".
			int level = this.GetLevel() + 1;
			if (level >= 3)
			{
				level = 3;
			}
			if (level <= 1)
			{
				level = 1;
			}
			this.renderState = this.GetPrimaryService().LoadModel("SuperchargerWagon_" + level.ToString());
		}

		/// <summary>
		/// At GetLevel() 1 with a block carried, requests for levels up to 2 pass and 3 fails.
		/// </summary>
		public bool HasSupportLevel(int level)
		{
			// Needs at least one carried block and a wagon level (GetLevel() + 1) of at least the
			// requested level.
			return !(this.GetFirstCargo() == null) && this.GetLevel() + 1 >= level;
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			// ArrangeCargo may already have closed and cleared ironRecipe, in which case this is
			// skipped.
			if (this.ironRecipe != null)
			{
				this.ironRecipe.Destroy(false);
				this.ironRecipe = null;
			}
			// Iterates a copy, so any change Destroy makes to Children cannot disturb the loop.
			foreach (IMovable child in new List<IMovable>(this.Children))
			{
				((Context)child).Destroy(false);
			}
		}

		public override bool TryLink(SceneObject target, bool simulate)
		{
			// If the base class links the target, the stone-loading path below is skipped.
			if (base.TryLink(target, simulate))
			{
				return true;
			}
			if (this.CanTake(target) && !this.IsBlocked())
			{
				// With simulate set, this only reports whether loading would succeed and changes
				// nothing.
				if (!simulate)
				{
					target.SetVelocity(Vector3.Zero);
					target.Parent = this;
				}
				return true;
			}
			return false;
		}

		public override SceneObject PickAt(Vector3 position)
		{
			if (this.IsBlocked())
			{
				return null;
			}
			// With one child or none, nothing can be picked, so the last carried block stays on
			// the wagon. The position argument is not used.
			if (this.GetChildren<SceneObject>().Count<SceneObject>() <= 1)
			{
				return null;
			}
			foreach (SceneObject result in this.GetChildren<SceneObject>())
			{
				if (result != this.GetHeldCargo())
				{
					return result;
				}
			}
			return null;
		}

		public override void UpdateVisuals(FrameContext frame)
		{
			base.UpdateVisuals(frame);
			if (this.GetFirstCargo() != null && !this.IsInZoomArea)
			{
				this.renderState.Play(AnimationData.Type.IdleSuperchargerWagon);
				// The named handle "superchargeSound" is what the StopSoundByName call below
				// stops.
				this.GetTertiaryService().PlaySoundByName("sfx_wagon_supercharger", new Vector3?(this.WorldPosition), this.GetLayer(), "superchargeSound");
				return;
			}
			this.renderState.Play(AnimationData.Type.Idle);
			this.GetTertiaryService().StopSoundByName("superchargeSound");
		}

		public override void Attach(UpdateContext context)
		{
			base.Attach(context);
			// Consumption pauses while IsBlocked() is true or IsInZoomArea is set.
			if (this.IsBlocked() || this.IsInZoomArea)
			{
				return;
			}
			this.superchargeTimer.ApplyState(context);
			// Expiry is handled before the pick below, so a consumed block is replaced within the
			// same call.
			if (this.superchargeTimer.IsExpired)
			{
				this.superchargeTimer.Stop();
				if (this.GetHeldCargo() != null)
				{
					this.GetHeldCargo().Destroy(true);
					this.SetHeldCargo(null);
				}
			}
			if (this.GetHeldCargo() == null)
			{
				this.SetHeldCargo(this.FindChild<MaterialBlock>());
				if (this.GetHeldCargo() != null)
				{
					// Each block runs for superchargeDuration (20 seconds); the 1-second length
					// given at construction is overwritten here.
					this.superchargeTimer.Restart(this.superchargeDuration);
				}
			}
		}

		public override void ArrangeCargo()
		{
			base.ArrangeCargo();
			Vector3 offset = this.cargoOffset;
			// At level 0 the stack shifts by baseLevelOffset, -0.3125 along X.
			if (this.GetLevel() == 0)
			{
				offset += this.baseLevelOffset;
			}
			// The held block goes at the bottom of the stack. With blocks 0.25 high, the held
			// block sits at Z 0.7 and the others at 0.95 and 1.2.
			if (this.GetHeldCargo() != null && this.Children.Contains(this.GetHeldCargo()))
			{
				this.GetHeldCargo().Position2 = offset;
				offset += new Vector3(0f, 0f, this.GetHeldCargo().RenderState.GetHeight());
			}
			foreach (MaterialBlock block in this.GetChildren<MaterialBlock>())
			{
				block.RenderState.Play(AnimationData.Type.Idle);
				if (!(block == this.GetHeldCargo()))
				{
					block.Position2 = offset;
					offset += new Vector3(0f, 0f, block.RenderState.GetHeight());
				}
			}
			// Clearing ironRecipe after RequestClose means the label is closed only once and
			// ReleaseCargo will not destroy it again.
			this.Frozen();
			if (this.ironRecipe != null)
			{
				this.ironRecipe.RequestClose();
				this.ironRecipe = null;
			}
		}

		private MaterialBlock heldCargo;

		protected Sender timerNotifier;

		/// <summary>
		/// Caps both CanTake and CanAcceptKind and is the divisor in GetFillRatio.
		/// </summary>
		public int maxCargo = 3;

		private float superchargeDuration = 20f;

		/// <summary>
		/// The 1-second length is only the initial value; Attach restarts the timer with
		/// superchargeDuration.
		/// </summary>
		private Countdown superchargeTimer = new Countdown(1f, Priority.Low, null, false);

		private Sender heldCargoNotifier;

		private bool hasLinkedTarget;

		public FadeTransition ironRecipe;

		protected Vector3 recipeOffset = new Vector3(0f, 0f, 1.6f);

		private Vector3 cargoOffset = new Vector3(0f, -0.1f, 0.7f);

		private Vector3 baseLevelOffset = new Vector3(-0.3125f, 0f, 0f);
	}
}
