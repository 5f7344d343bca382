using Statistics;

namespace Presentation
{
    /// <summary>
    /// A step of a bot's behaviour (also called IBehavior in Scripting). Execute runs one frame
    /// and returns what runs next: this to go on, another behaviour to switch to it, null when done.
    /// </summary>
    public abstract class BehaviorResult<T>
    {
        public abstract BehaviorResult<T> Execute(UpdateContext context, T subject);
    }
}
