/*
 * Runs a wagon that holds at most one creature as a child. When the wagon settles (Stop), a
 * cooldown of 10 minus 3 per boosted level starts, and a patting hand is drawn above the creature.
 * Once the cooldown expires, each Attach calls ApplyState(true) on the creature, and
 * FindSelectableRoot starts returning it. Releasing or dropping cargo turns the creature into a
 * model explosion and destroys it. Workers are always allowed to interact with the wagon, but they
 * do not trigger the base action.
 */
using System;

using Microsoft.Xna.Framework;

using Callbacks;
using Components;
using Contracts;
using Effects;
using Gameplay;
using Interop2;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons
{
	public class DomesticatorWagon : WagonBase
	{
		ModelAsset hand;
		/// <summary>
		/// Places the hand above the creature's top; set in Stop when the cooldown starts.
		/// </summary>
		Matrix handTransform;
		/// <summary>
		/// Runs only while a creature is held; Stop restarts it and stops it.
		/// </summary>
		Countdown cooldown;

		public override void Serialize(ref LqBuffer state)
		{
			state.PushAll(upgradeSync, slotSync, indexSync, burnSync, damageSync,
				PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion,
				updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier,
				(Sender) Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Domesticator;
		}

		/// <summary>
		/// Gets the animal held by the wagon.
		/// </summary>
		Creature GetWork()
		{
			return FindChild<Creature>();
		}

		float GetCurrentMaxCooldown()
		{
			// Level 0 gives 10 seconds, level 1 gives 7, and level 2 gives 4.
			return 10 - GetBoostedLevel() * 3;
		}

		public override bool CanInteractWith(Worker source, SceneObject reason)
		{
			return base.CanInteractWith(source, reason) || reason is Worker;
		}

		protected override void OnActionStarted(UpdateContext state, Worker player, SceneObject observer)
		{
			// Base action handling is skipped when the observer is a Worker.
			if (!(observer is Worker))
				base.OnActionStarted(state, player, observer);
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();
			if (GetWork() != null)
			{
				// The explosion copies the creature's mesh and motion before the creature is
				// destroyed, because GetWork finds it only while it is still a child.
				AddChild(new ModelExplosion(GetWork().RenderState.GetMesh(), GetWork().WorldPosition, GetWork().Velocity(),
					GetWork().Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
				GetWork().Destroy(false);
			}
		}

		protected override void DropCargo()
		{
			base.DropCargo();
			if (GetWork() != null)
			{
				AddChild(new ModelExplosion(GetWork().RenderState.GetMesh(), GetWork().WorldPosition, GetWork().Velocity(),
					GetWork().Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
				GetWork().Destroy(false);
			}
		}

		public DomesticatorWagon()
			: base("MilkWagon_1", 1.6f, 0.75f, Switch.On)
		{
			cooldown = new Countdown(10f, Priority.High, null, false);
			RefreshLevelVisuals();
			hand = GetPrimaryService().LoadModel("Hand_1");
			hand.Play(AnimationData.Type.Pet);
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			int newLevel = GetLevel() + 1;
			// The level is clamped to model suffixes 1 to 3.
			if (newLevel >= 3)
				newLevel = 3;
			if (newLevel <= 1)
				newLevel = 1;
			renderState = GetPrimaryService().LoadModel("DomesticatorWagon_" + newLevel.ToString());
		}

		public override void Attach(UpdateContext state)
		{
			base.Attach(state);

			cooldown.ApplyState(state);
			// Applied on every update after expiry, for as long as the creature stays.
			if (cooldown.IsExpired && GetWork() != null)
			{
				GetWork().ApplyState(true);
			}
		}

		public override bool TryLink(SceneObject interaction, bool mustManuallyBeAccepted)
		{
			if (base.TryLink(interaction, mustManuallyBeAccepted))
				return true;

			// if broken cannot serve someone
			if (IsBlocked())
				return false;

			// Only an empty wagon accepts a creature. With manual acceptance it only reports the
			// fit; otherwise the creature is parented at the wagon's origin and its velocity is
			// zeroed.
			if (interaction is Creature && GetWork() == null)
			{
				if (!mustManuallyBeAccepted)
				{
					interaction.Parent = this;
					interaction.Position2 = Vector3.Zero;
					interaction.SetVelocity(Vector3.Zero);
				}
				return true;
			}

			return false;
		}

		public override SceneObject FindSelectableRoot()
		{
			// The creature becomes selectable only after the cooldown ends.
			if (GetWork() != null && cooldown.IsExpired)
			{
				return GetWork();
			}

			return null;
		}

		public override bool CanLinkTo(SceneObject orderer)
		{
			if (base.CanLinkTo(orderer))
				return true;

			// if broken cannot serve someone
			if (IsBlocked())
				return false;

			// Uses the same creature and emptiness test as TryLink.
			if (orderer is Creature && GetWork() == null)
			{
				return true;
			}

			return false;
		}

		public override void Stop()
		{
			base.Stop();

			// The cooldown restarts only when it is not already running, so repeated Stop calls do
			// not reset it.
			if (GetWork() != null && !cooldown.IsRunning)
			{
				cooldown.Restart(GetCurrentMaxCooldown());

				handTransform = Matrix.CreateTranslation(0f, 0f, GetWork().RenderState.GetHeight() +
					GetWork().WorldPosition.Z);
			}

			// If the creature has left, a running cooldown is dropped.
			if (GetWork() == null && cooldown.IsRunning)
			{
				cooldown.Stop();
			}
		}

		public override void Add(FrameContext state)
		{
			base.Add(state);
			// Peers that are not master, and replays, also advance the cooldown in this frame
			// step.
			if (!IsMaster || IsReplayed)
				cooldown.ApplyState(state);

			// The hand animates and draws only during a cooldown that is running and not yet
			// expired.
			if (GetWork() != null && cooldown.IsRunning && !cooldown.IsExpired)
			{
				hand.Update(state.Time);
				hand.Draw(handTransform * TransformMatrix, state.Input2, Permissions.Combo12);
			}
		}
	}
}
