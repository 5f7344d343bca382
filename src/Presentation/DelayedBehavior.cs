using Statistics;

namespace Presentation
{
    /// <summary>
    /// Waits the given seconds of game time, then hands over to the behaviour set with SetNext
    /// (or ends when none is set).
    /// </summary>
    public class DelayedBehavior<T> : BehaviorResult<T>
    {
        private double secondsLeft;
        private BehaviorResult<T> next;

        public DelayedBehavior(float seconds)
        {
            secondsLeft = seconds;
        }

        public void SetNext(BehaviorResult<T> next)
        {
            this.next = next;
        }

        public override BehaviorResult<T> Execute(UpdateContext context, T subject)
        {
            secondsLeft -= context.Time.ElapsedGameTime.TotalSeconds;
            return secondsLeft > 0 ? this : next;
        }
    }
}
