using System;
using ms = global::System;

namespace Profiles
{
    using GameEngine;

    /// <summary>
    /// Extends the store with per-player overloads and aggregates.
    /// </summary>
    public interface IStatisticsTracker : Statistics.IStatisticsStore
    {
        Single Get(Players.PlayerId player, StatisticsType type);
        Single GetTotal(StatisticsType type);
        /// <summary>
        /// Counts the values that satisfy the predicate.
        /// </summary>
        Int32 Count(StatisticsType type, ms.Func<Single, Boolean> predicate);
        Int32 CountPlayers(StatisticsType type);
        /// <summary>
        /// includeLocal chooses whether local values count toward the aggregate.
        /// </summary>
        Single GetAggregate(StatisticsType type, Boolean includeLocal);
        void Set(Players.PlayerId player, StatisticsType type, Single value);
        void Add(Players.PlayerId player, StatisticsType type, Single value);
        void SetMax(Players.PlayerId player, StatisticsType type, Single value);
    }
}
