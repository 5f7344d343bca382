/*
 * A flamingo set up hidden with a random facing that switches between an Active phase and a rest
 * phase on a countdown, and freezes for good once a Worker becomes its parent. Initialize creates
 * the senders for Active and stopped and must run before Apply, since the Active setter goes
 * through activeSender. Drawing and selection follow one rule: both are allowed while the flamingo
 * is not Active or is stopped.
 */
using Callbacks;
using Components;
using Contracts;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons
{
	public class FlamingoBot : Locomotive, IMovement, IUpdatable
	{
		public Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		public override void Initialize()
		{
			base.Initialize();
			activeSender = LqFactory.Create<bool>(Priority.Medium, entity => ((FlamingoBot) entity).Active, delegate(Context entity, bool value)
			{
				((FlamingoBot) entity).Active = value;
			});
			stoppedSender = LqFactory.Create<bool>(Priority.Medium, entity => ((FlamingoBot) entity).stopped, delegate(Context entity, bool value)
			{
				((FlamingoBot) entity).stopped = value;
			});
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(activeSender, stoppedSender, OwnerSync, SlotSync, QuantitySync, PlacedSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slots);
		}

		public override bool IsMovable
		{
			get { return true; }
		}

		public override bool IsSolid
		{
			get { return true; }
		}

		private bool Active
		{
			get
			{
				return active;
			}
			set
			{
				active = value;
				// activeSender.Remove runs on every assignment, so each change goes through the
				// sender.
				activeSender.Remove(this);
			}
		}

		public override Vector3 Position2
		{
			// The setter forces Z to 0, so the flamingo stays on the ground.
			get { return position; }
			set
			{
				position = value;
				position.Z = 0f;
				InvalidateMatrix();
			}
		}

		public override bool Selectable
		{
			get { return !Active || stopped; }
		}

		private void SetUp()
		{
			random = new Loader();
			renderState = ((SceneObject) this).GetPrimaryService().LoadModel("Flamingo_1");
			Hidden = true;
			rotation.Z = ((SceneObject) this).GetPrimaryService().NextAngle();
			InvalidateMatrix();
			// The first phase lasts a random time between minStandTime and maxStandTime; with both
			// at 3 it is always 3 seconds.
			stateTimer = new Countdown(minStandTime + (maxStandTime - minStandTime) * (float)random.NextDouble(), Priority.Low, null, false);
			stateTimer.Start();
		}

		public FlamingoBot() : base(null, Kind.Option6, null, new Shape(0.5f))
		{
			SetUp();
		}

		public override SceneObject FindSelectableRoot()
		{
			if (Selectable)
			{
				return base.FindSelectableRoot();
			}
			return null;
		}

		public override SceneObject FindSelectable()
		{
			if (Selectable)
			{
				return this;
			}
			return null;
		}

		public override void Remove(FrameContext frame)
		{
			if (!Active || stopped)
			{
				base.Remove(frame);
			}
		}

		public void Apply(UpdateContext context)
		{
			if (stopped)
			{
				return;
			}
			if (Parent is Worker)
			{
				// Nothing in this class clears stopped, so the timer stays frozen from here on.
				stopped = true;
				stoppedSender.Remove(this);
				return;
			}
			stateTimer.ApplyState(context);
			if (stateTimer.IsExpired)
			{
				// An expired Active phase gives way to an inactive phase of walkTime (1 second);
				// an expired inactive phase starts a new Active one of random stand length.
				if (Active)
				{
					this.Active = false;
					stateTimer.Restart(walkTime);
					return;
				}
				this.Active = true;
				stateTimer.Restart(minStandTime + (maxStandTime - minStandTime) * (float)random.NextDouble());
			}
		}

		private float minStandTime = 3f;

		private float maxStandTime = 3f;

		private Sender activeSender;

		private Sender stoppedSender;

		private bool stopped;

		private float walkTime = 1f;

		private Countdown stateTimer;

		private Loader random;

		private bool active = true;
	}
}
