using System;
using Entities;
using GameEngine.DynamicObjects.Behaviors;
using Statistics;

namespace Presentation
{
    /// <summary>
    /// A step of a bot's behaviour (also called IBehavior in Scripting). Execute runs one frame
    /// and returns what runs next: this to go on, another behaviour to switch to it, null when done.
    /// The state machine running it calls OnStart before its first frame and OnEnd once it is left.
    /// </summary>
    public abstract class BehaviorResult<T>
    {
        /// <summary>
        /// What a failing behaviour hands over to, given the reason; the planner sets it to record
        /// the reason. Without one the behaviour just ends.
        /// </summary>
        public Func<ErrorReason, BehaviorResult<T>> FallbackFactory = reason => null;

        public abstract BehaviorResult<T> Execute(UpdateContext context, T subject);

        public virtual void OnStart(T subject, TrackMap map)
        {
        }

        public virtual void OnEnd(T subject, TrackMap map)
        {
        }
    }
}
