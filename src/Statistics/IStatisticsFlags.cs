using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Statistics
{
    /// <summary>
    /// Write-only switches for statistics tracking and a multiplier.
    /// </summary>
    public interface IStatisticsFlags
    {
        Boolean IsTracking { set; }
        Single Multiplier { set; }
    }
}
