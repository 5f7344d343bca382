/*
 * A physics body that stands in for a Character owner. Bounds, the pending-override flag,
 * interaction checks, motion reset and actions all go to the owner, and ownerSignal syncs the
 * owner reference by id. With no owner, each of these falls back to default bounds, false, or no
 * call.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Game.Terrain;
using Interop2;
using Layout;
using Profiles;
using Scripting;
using Statistics;

namespace Gameplay
{
	public class PitWallWrapper : PhysicsBody, IScalable, Scripting.IUpdatable
	{
		private Character owner;

		protected Sender ownerSignal;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(ownerSignal, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override BoundingBox GetBounds()
		{
				if (owner != null)
				{
					return owner.GetBounds();
				}
				// With no owner the bounds are a default box.
				return default(BoundingBox);
		}

		[Browsable(false)]
		public override bool HasPendingOverride
		{
			get
			{
				return owner != null && owner.HasPendingOverride;
			}
			set
			{
				if (owner != null)
				{
					owner.HasPendingOverride = value;
				}
			}
		}

		public int Scale()
		{
			return 0;
		}

		public override void Initialize()
		{
			base.Initialize();
			ownerSignal = NetSerializers.CreateSender(Priority.High, (Context entity) => (entity as PitWallWrapper).owner, delegate(Context entity, Character value)
			{
				(entity as PitWallWrapper).owner = value;
			}, FindById);
		}

		public PitWallWrapper(Character wrapped)
			: base(false, 0f, 0.3f, 0.1f, new Shape(0.7f, 1f, 0f, 0f), Priority.High, Switch.On)
		{
			owner = wrapped;
		}

		public override bool CanInteractWith(Worker worker, SceneObject item)
		{
			return owner != null && owner.CanInteractWith(worker, item);
		}

		public override void ResetMotion()
		{
			if (owner != null)
			{
				owner.ResetMotion();
			}
		}

		public override void ProcessAction(UpdateContext context, Worker worker, SceneObject item = null)
		{
			if (owner != null)
			{
				owner.ProcessAction(context, worker, item);
			}
		}

		/// <summary>
		/// Add and Remove are empty, so neither runs the base behaviour.
		/// </summary>
		public override void Add(FrameContext frame)
		{
		}

		public override void Remove(FrameContext frame)
		{
		}

		public void Resize(UpdateContext context)
		{
			// Resizing activates the owner, which reloads its model and, on the master instance,
			// sets Settled.
			if (owner != null)
			{
				owner.ApplyState(true);
			}
		}
	}
}
