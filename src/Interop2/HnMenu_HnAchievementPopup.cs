/*
 * Defines a FrameContext that adds a BlueprintRenderer to UpdateContext, and an AirdropPlane
 * creature that carries actors to checked positions on a track map. TryDrop pulls the plane near
 * the actor if it is too far away, checks where a crate fits, and queues a PendingDrop as a child.
 * On each Attach the plane either thrusts along its cruise direction while the queue is empty, or
 * releases the first queued drop once it is within reach. A release moves the actor to the stored
 * position, gives it the plane's velocity and plays a sound.
 */
using Scripting;
using Statistics;
using Callbacks;
using Wagons2;
using Gameplay;
using Profiles;
using Support;
using Components;
using Contracts;
using Entities;
using Game.Terrain;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Interop2;
using System.Linq;
using System.Collections.Generic;
namespace Interop2 {
    public class FrameContext : UpdateContext
    {
        public BlueprintRenderer Input2;
    }
}


namespace Wagons2
{
	public class AirdropPlane : Creature
	{
		public class PendingDrop : Context
		{
			public SceneObject actor;

			public Vector3 position;

			public Gameplay.Crate body;

			public PendingDrop(SceneObject actor, Vector3 position, Gameplay.Crate body)
				: base(Switch.On)
			{
				this.actor = actor;
				this.position = position;
				this.body = body;
			}

			public override void Serialize(ref LqBuffer buffer)
			{
				buffer.Append(this.Slot);
			}
		}

		private List<PendingDrop> pendingDrops;

		/// <summary>
		/// Fixed diagonal heading, used only while no drops are pending.
		/// </summary>
		private readonly Vector3 cruiseDirection = new Vector3(1f, 1f, 0f);

		private const float DropReach = 4f;

		public const float DropHeight = 10f;

		/// <summary>
		/// Offset from the actor at which the plane reappears. Its length also serves as the
		/// distance threshold in TryDrop.
		/// </summary>
		protected Vector3 SpawnOffset = new Vector3(-10f, 30f, 0f);

		public override void Destroy()
		{
			base.Destroy();
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public AirdropPlane()
			: base(1f, 1f, 0f, new Shape(1f))
		{
			this.speed = 20f;
			this.forwardSpeed = 200f;
			this.InitializePlane();
		}

		private void InitializePlane()
		{
			this.pendingDrops = new List<PendingDrop>();
			this.renderState = base.GetPrimaryService().LoadModel("Plane_1");
			this.turnRate = 0.02f;
			this.renderState.Play(AnimationData.Type.Fly);
			this.Settled = false;
			this.Position2 = new Vector3(0f, 0f, 10f) + this.SpawnOffset;
		}

		public bool TryDrop(TrackMap map, SceneObject actor, Vector3 position, bool force = false)
		{
			// Example: the default offset (-10, 30, 0) has a squared length of 1000. A plane more
			// than about 31.6 units from the target is therefore moved to the actor's X and Y plus
			// the offset, keeping its own height.
			if ((this.Position2 - position).LengthSquared() > this.SpawnOffset.LengthSquared())
			{
				this.Position2 = new Vector3(actor.Position2.X, actor.Position2.Y, this.Position2.Z) + this.SpawnOffset;
				this.Drift(-this.SpawnOffset);
			}
			Gameplay.Crate crate = new Gameplay.Crate();
			PendingDrop drop = new PendingDrop(actor, position, crate);
			if (map.CanPlaceOnPart(crate, drop.position, true, false, null))
			{
				// The placement check may move the crate, so the drop takes the crate's resolved
				// position and then sets its height to 10, the same value as DropHeight.
				drop.position = crate.Position2;
				drop.position.Z = 10f;
				drop.body = crate;
				this.AddChild(drop);
				this.pendingDrops.Add(drop);
				return true;
			}
			// If placement fails, nothing is queued and the plane is left where it was placed
			// above.
			return false;
		}

		public override void Attach(UpdateContext context)
		{
			if (this.pendingDrops.Count == 0)
			{
				this.Thrust(this.cruiseDirection);
			}
			else
			{
				// Drops are released strictly in the order they were queued, so later ones wait
				// even if the plane passes over them first.
				PendingDrop drop = this.pendingDrops.First();
				if (this.FindNearby(drop.position, 4f))
				{
					this.pendingDrops.Remove(drop);
					this.Drop(drop);
				}
			}
			base.Attach(context);
		}

		private void Drop(PendingDrop drop)
		{
			// The actor takes on the plane's velocity, so it leaves the drop point moving with the
			// plane.
			drop.actor.Position2 = drop.position;
			drop.actor.SetVelocity(this.Velocity());
			base.GetTertiaryService().PlaySoundByName("Airplane_Drop", this.WorldPosition, this.CurrentTile);
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			this.renderState.Play(AnimationData.Type.Fly);
			this.renderState.SetSpeed(0.035f);
		}
	}
}
