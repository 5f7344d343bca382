// Stands in for the rooms client library's level setting that the connect calls pass along.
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
