/*
 * Keeps an owner running until a Countdown expires. Each update feeds the context to the countdown
 * and continues only while it has not expired. Initialize also stores the countdown's Sampler as a
 * second sender, which Serialize pushes ahead of the inherited owner link.
 */
using Protocols;
using Callbacks;
using Scripting;
using Profiles;
using Effects;
using Statistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.Terrain;
using Gameplay;
using System.Runtime.CompilerServices;

namespace Components
{
	public class TimedActor : ActorBehavior
	{
		protected Sender link2;

		private Countdown timer;

		[CompilerGenerated]
		public Countdown Controller()
		{
			return this.timer;
		}

		[CompilerGenerated]
		private void SetController(Countdown value)
		{
			this.timer = value;
		}

		/// <summary>
		/// Defaults to a duration of 1, no owner, and a countdown that starts at once.
		/// </summary>
		public TimedActor()
			: this(1f, (SceneObject)null, true)
		{
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(link2, link, Slot);
		}

		public override void Initialize()
		{
			base.Initialize();
			link2 = Controller().Sampler;
		}

		public TimedActor(float duration, SceneObject owner, bool start = true)
			: base(owner)
		{
			this.SetController(new Countdown(duration, Priority.Low, null, false));
			// The countdown is stopped right after creation, so it runs only once Activate is
			// called, here when start is true or later by the caller.
			Controller().Stop();
			if (start)
			{
				Activate();
			}
		}

		public void Activate()
		{
			Controller().Start();
		}

		public override bool ShouldContinue(UpdateContext context)
		{
			Controller().ApplyState(context);
			return !Controller().IsExpired;
		}
	}
}
