using Presentation;
using Statistics;

namespace Scripting
{
	/// <summary>
	/// Behaviour that does nothing for a while and then ends. The length is drawn once, evenly
	/// between the two bounds; one bound gives a fixed length.
	/// </summary>
	public class TimedBehavior<T> : BehaviorResult<T> where T : class
	{
		private static readonly Profiles.Loader random = new Profiles.Loader();

		private readonly float duration;

		private float elapsed;

		public TimedBehavior(float seconds) : this(seconds, seconds)
		{
		}

		public TimedBehavior(float minSeconds, float maxSeconds)
		{
			duration = minSeconds + (float)random.NextDouble() * (maxSeconds - minSeconds);
		}

		public override BehaviorResult<T> Execute(UpdateContext context, T owner)
		{
			elapsed += (float)context.Time.ElapsedGameTime.TotalSeconds;
			if (elapsed >= duration)
			{
				return null;
			}
			return this;
		}
	}
}
