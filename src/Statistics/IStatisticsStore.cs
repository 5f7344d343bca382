using System;
using ms = global::System;

namespace Statistics
{
    using GameEngine;

    /// <summary>
    /// Statistic values are held as Single; SetMax is a separate call from Set.
    /// </summary>
    public interface IStatisticsStore
    {
        /// <summary>
        /// Reads the value stored for a statistic type.
        /// </summary>
        Single Get(StatisticsType type);
        void Set(StatisticsType type, Single value);
        void Add(StatisticsType type, Single value);
        void SetMax(StatisticsType type, Single value);
    }
}
