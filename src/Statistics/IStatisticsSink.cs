using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Records an amount against an actor.
    /// </summary>
    internal interface IStatisticsSink
    {
        void Record(Contracts.Actor actor, Int32 amount);
    }
}
