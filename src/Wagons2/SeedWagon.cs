/*
 * Plants a tree or an object on a free tile near the wagon each time a 15-second countdown runs
 * out. The kind comes from the train's class, and the new object's starting level comes from the
 * wagon level. Attach drives the countdown and the placement. UpdateVisuals reads the same
 * countdown to play a crafting animation over its last stretch, and Serialize pushes the
 * countdown's sampler ahead of the shared wagon fields.
 */
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons2
{
	public class SeedWagon : WagonBase
	{
		public SeedWagon() : base("SeedWagon_1", 1.6f, 0.75f, Switch.On)
		{
			this.renderState.Play(AnimationData.Type.Idle);
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.timerNotifier, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Seed;
		}

		public override void Initialize()
		{
			this.timerNotifier = this.seedTimer.Sampler;
			base.Initialize();
		}

		/// <summary>
		/// Nothing runs while GetTrain() is null, because the tile kind to plant comes from it.
		/// </summary>
		public override void Attach(UpdateContext context)
		{
			if (this.GetTrain() == null)
			{
				return;
			}
			base.Attach(context);
			if (this.IsBlocked())
			{
				return;
			}
			if (!this.seedTimer.IsRunning)
			{
				this.seedTimer.Start();
			}
			// The countdown only advances in calls that get past the train and blocked checks
			// above.
			this.seedTimer.ApplyState(context);
			Kind kind = this.GetTrain().GetTrainClass();
			if (this.seedTimer.IsExpired)
			{
				SceneObject seed;
				// Non-walkable kinds become an ObjectProperty; walkable kinds become a planted
				// PropertyState.
				if (!BiomeExtensions.IsWalkable(kind))
				{
					seed = new ObjectProperty(kind, false);
				}
				else
				{
					seed = new PropertyState(PropertyState.TreeOrigin.Planted, kind);
				}
				(seed as PropertyState)?.ChopTo(this.GetLevel() - 1);
				(seed as ObjectProperty)?.AddMineLevel(this.GetLevel() - 1);
				GridPoint2 tile;
				// A candidate tile is rejected if a TrackPiece is found within 1 of its world
				// position. If no tile is found, the countdown is not stopped, so placement is
				// tried again on later calls.
				if (context.Input.TryFindFreeTile(this.WorldPosition, seed, out tile, 3, (GridPoint2 candidate) => context.Input.FindNodeNear(TrackMap.TileToWorld(candidate), 1, (SceneObject node) => node is TrackPiece) == null))
				{
					context.Input.PlaceNodeAt(seed, tile, false);
					// Stopping here lets the start check above begin a new cycle on a later call.
					this.seedTimer.Stop();
				}
			}
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			// Clamps GetLevel() + 1 into 1..3, so level 0 loads "SeedWagon_1" and level 5 loads
			// "SeedWagon_3".
			int level = this.GetLevel() + 1;
			if (level >= 3)
			{
				level = 3;
			}
			if (level <= 1)
			{
				level = 1;
			}
			this.renderState = this.GetPrimaryService().LoadModel("SeedWagon_" + level.ToString());
		}

		public override void UpdateVisuals(FrameContext frame)
		{
			if (this.seedTimer.GetElapsedFraction() > CraftAnimationStart)
			{
				this.RenderState.Play(AnimationData.Type.CraftSeed);
				// 0.13333333 is 1 minus CraftAnimationStart, so progress runs from 0 to 1 over the
				// last part of the countdown. At an elapsed fraction of 0.9333 the progress is
				// 0.5; with 15 seconds that part is the final 2 seconds.
				this.RenderState.SetProgress((this.seedTimer.GetElapsedFraction() - CraftAnimationStart) / 0.13333333f, false);
				return;
			}
			this.RenderState.Play(AnimationData.Type.Idle);
		}

		private const float SeedRange = 2f;

		private const float SeedDuration = 15f;

		private Sender timerNotifier;

		/// <summary>
		/// Its 15-second length matches SeedDuration.
		/// </summary>
		private Countdown seedTimer = new Countdown(15f, Priority.Low, null, false);

		private const float CraftAnimationStart = 0.8666667f;
	}
}
