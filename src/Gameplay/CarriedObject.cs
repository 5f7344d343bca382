/*
 * Base for a physics body that holds another scene object and gates access to it with a countdown.
 * Each Tick first advances the countdown and reacts to the subclass's primed state, then lets the
 * subclass handle input. The held object is handed out only after a release cycle has set IsReady.
 * ResolveLink uses the peek flag to choose between looking at the held object and taking it.
 */
using Callbacks;
using Components;
using Contracts;
using Game.Terrain;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
namespace Gameplay
{
	public abstract class CarriedObject : PhysicsBody, IEventSink
	{
		protected const float TimerDuration = 3f;

		/// <summary>
		/// Starts false, so nothing can be taken before the first release.
		/// </summary>
		protected bool IsReady;

		protected Countdown Timer;

		protected SceneObject HeldEntity;

		public abstract bool CanCarry(SceneObject target);

		protected abstract bool IsPrimed();

		protected abstract void OnDeploy();

		protected abstract void OnRelease();

		protected abstract void HandleInput(UpdateContext context);

		/// <summary>
		/// Whether a crafted piece waits on the object to be taken; a plain carried object makes
		/// none.
		/// </summary>
		public virtual bool HasCraftTarget()
		{
			return false;
		}

		public SceneObject GetHeldEntity()
		{
			return HeldEntity;
		}

		public CarriedObject()
			: base(false, 0f, 0.5f, 0f, new Shape(0.7f, 0.7f, 0f, 0f), Priority.High, Switch.On)
		{
			// Built with the same 3 as TimerDuration and not started here.
			Timer = new Countdown(3f, Priority.Low, null, false);
			Selectable = true;
		}

		public void Tick(UpdateContext context)
		{
			this.UpdatePrimedState(context);
			this.HandleInput(context);
		}

		private void UpdatePrimedState(UpdateContext context)
		{
			Timer.Update(context.Time);
			// While primed, the countdown starts once and OnDeploy runs once per start. After
			// priming ends, an expired countdown triggers OnRelease, stops, and marks the held
			// object ready.
			if (IsPrimed())
			{
				if (!Timer.IsRunning)
				{
					Timer.Start();
					IsReady = false;
					OnDeploy();
				}
			}
			else if (Timer.IsExpired)
			{
				OnRelease();
				Timer.Stop();
				IsReady = true;
			}
		}

		public override SceneObject ResolveLink(SceneObject target, bool peek)
		{
			SceneObject selected = null;
			// Peeking reads the held object without clearing it. A real request takes it out of
			// HeldEntity and stores it back below if linking fails.
			selected = ((!peek) ? FindSelectableRoot() : FindSelectable());
			if (selected == null)
			{
				return null;
			}
			if (selected == this)
			{
				return selected;
			}
			if (this.TryLink(target, peek))
			{
				return selected;
			}
			if (!peek)
			{
				HeldEntity = selected;
			}
			return null;
		}

		public override SceneObject FindSelectable()
		{
			if (HeldEntity != null && IsReady)
			{
				return HeldEntity;
			}
			return null;
		}

		public override SceneObject FindSelectableRoot()
		{
			if (HeldEntity != null && IsReady)
			{
				SceneObject held = HeldEntity;
				HeldEntity = null;
				return held;
			}
			return this;
		}

		public override void Remove(FrameContext frame)
		{
			if (HeldEntity != null)
			{
				HeldEntity.Remove(frame);
			}
		}

		public virtual void Handle(FrameContext frame)
		{
			frame.Input2.Batcher.DrawModel(Timer, Position2, StatusBar.BarStyle.FillRight, byte.MaxValue);
		}
	}
}
