/*
 * Four report methods. They cover session stats (position, owner, level, timestamp), loading times
 * as a list of longs, item events and generation snapshots.
 */
using System;
using ms = global::System;

namespace Protocols
{
    public interface IWagonCommands
    {
        void OnSessionStats(Effects.StatisticsRecord data, Layout.SaveCode position, Int32 ownerId, Int32 level, Boolean upgraded, Single rotation, Int64 timestamp, Int32 seed, ToolKind tool);
        void ReportLoadingTimes(ms.Collections.Generic.List<Int64> ids);
        void OnItemEvent(Contracts.Kind kind, ItemKind item, Int32 amount, Single delay, Boolean force);
        /// <summary>
        /// Takes four UInt64 values besides the id, the snapshot and the tick.
        /// </summary>
        void ReportGeneration(UInt64 id, Rendering.Tower snapshot, Int64 tick, UInt64 first, UInt64 second, UInt64 third, UInt64 fourth);
    }
}
