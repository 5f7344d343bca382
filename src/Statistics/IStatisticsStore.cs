/*
 * Single statistic values keyed by StatisticsType, with a read, a set, an add and a set-if-higher.
 * Each method takes the type first.
 */
using System;
using ms = global::System;

namespace Statistics
{
    using GameEngine;

    public interface IStatisticsStore
    {
        Single GetStatisticValue(StatisticsType type);
        void SetStatistic(StatisticsType type, Single value);
        void AddStatistic(StatisticsType type, Single value);
        void SetStatisticIfHigher(StatisticsType type, Single value);
    }
}
