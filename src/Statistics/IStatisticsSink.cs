using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Records an amount against an actor.
    /// </summary>
    internal interface IStatisticsSink
    {
        void UpdateNeighbors(Contracts.TileNeighbors neighbors, Int32 height);
    }
}
