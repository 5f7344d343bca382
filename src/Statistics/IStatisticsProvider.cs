using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Provides statistics for an actor and profile; local and remote sources are chosen by flag.
    /// </summary>
    internal interface IStatisticsProvider
    {
        void Provide(Contracts.Actor actor, Profiles.Profile profile, Boolean includeLocal, Boolean includeRemote, Int32 count);
    }
}
