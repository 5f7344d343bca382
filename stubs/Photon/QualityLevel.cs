// Stands in for the rooms client library's log level, passed when connecting.
using ms = global::System;

namespace Core
{
    /// <summary>
    /// Low is zero.
    /// </summary>
    public enum QualityLevel : int
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Ultra = 3,
    }
}
