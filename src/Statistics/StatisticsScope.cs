using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// Where statistics come from: local, online or both.
    /// </summary>
    public enum StatisticsScope : int
    {
        Local,
        Online,
        All,
    }
}
