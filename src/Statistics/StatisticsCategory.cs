using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// The scope a statistic is kept in: global, per player or per session.
    /// </summary>
    public enum StatisticsCategory : int
    {
        Global,
        Player,
        Session,
    }
}
