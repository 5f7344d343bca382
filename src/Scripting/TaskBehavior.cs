using Entities;
using Presentation;
using Statistics;

namespace Scripting
{
	/// <summary>
	/// State machine that runs one behaviour at a time for its owner. Each update runs the current
	/// behaviour; the behaviour it returns runs next, and null ends it. With no behaviour left,
	/// PlanBehavior picks the next one, given the one that ended last. Only an active machine runs.
	/// </summary>
	public abstract class TaskBehavior<T> : ComponentSlot<T> where T : class
	{
		private BehaviorResult<T> behavior;

		private BehaviorResult<T> previous;

		private bool started;

		private T owner;

		private TrackMap map;

		protected abstract void PlanBehavior(BehaviorResult<T> previous, T owner, TrackMap map);

		/// <summary>
		/// Replaces the current behaviour. A behaviour that had started gets OnEnd first; the new
		/// one gets OnStart on the next update. Null makes the next update plan afresh.
		/// </summary>
		public void SetBehavior(BehaviorResult<T> next)
		{
			if (next == behavior)
			{
				return;
			}
			if (behavior != null && started)
			{
				behavior.OnEnd(owner, map);
			}
			if (behavior != null)
			{
				previous = behavior;
			}
			behavior = next;
			started = false;
		}

		public void Update(UpdateContext context, T unit)
		{
			if (!IsActive())
			{
				return;
			}
			owner = unit;
			map = context.Input;
			if (behavior == null)
			{
				PlanBehavior(previous, unit, map);
				if (behavior == null)
				{
					return;
				}
			}
			if (!started)
			{
				started = true;
				behavior.OnStart(unit, map);
			}
			SetBehavior(behavior.Execute(context, unit));
		}
	}
}
