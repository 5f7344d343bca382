using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Provides statistics for an actor and profile; local and remote sources are chosen by flag.
    /// </summary>
    internal interface IStatisticsProvider
    {
        /// <summary>
        /// The thing standing on this ground, or null.
        /// </summary>
        Components.SceneObject GetParent();
        void Configure(Contracts.TileNeighbors neighbors, Profiles.FlagSet flags, Boolean leftEdge, Boolean bottomEdge, Int32 height);
    }
}
