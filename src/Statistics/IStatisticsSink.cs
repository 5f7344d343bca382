using System;
using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// A tile object whose look depends on the tiles around it; its map hands it its
    /// neighbourhood and height.
    /// </summary>
    internal interface IStatisticsSink
    {
        void UpdateNeighbors(Contracts.TileNeighbors neighbors, Int32 height);
    }
}
