/*
 * Extends the statistics store with methods that take a worker, and with counting, summing and
 * maximum queries by statistic type.
 */
using System;
using ms = global::System;

namespace Profiles
{
    using GameEngine;

    public interface IStatisticsTracker : Statistics.IStatisticsStore
    {
        Single GetAtPosition(Gameplay.Worker player, StatisticsType type);
        Single SumForCurrentLevel(StatisticsType type);
        /// <summary>
        /// CountMatching takes a predicate over Single values, while CountPositive takes none.
        /// </summary>
        Int32 CountMatching(StatisticsType type, ms.Func<Single, Boolean> predicate);
        Int32 CountPositive(StatisticsType type);
        /// <summary>
        /// currentLevelOnly limits the maximum to the current level's values.
        /// </summary>
        Single GetMaximum(StatisticsType type, Boolean currentLevelOnly);
        /// <summary>
        /// These three take a worker besides the type and value that the store's SetStatistic,
        /// AddStatistic and SetStatisticIfHigher take.
        /// </summary>
        void SetAtPosition(Gameplay.Worker player, StatisticsType type, Single value);
        void AddAtPosition(Gameplay.Worker player, StatisticsType type, Single value);
        void MaxAtPosition(Gameplay.Worker player, StatisticsType type, Single value);
    }
}
