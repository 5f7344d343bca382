using ms = global::System;

namespace Statistics
{
    /// <summary>
    /// How a scheduled statistics update changes the value: adds to it, keeps the higher one, or
    /// sets it.
    /// </summary>
    public enum StatisticsCategory : int
    {
        Add,
        Max,
        Set,
    }
}
