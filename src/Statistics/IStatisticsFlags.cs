/*
 * Write-only properties for auto width and font scale.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Statistics
{
    public interface IStatisticsFlags
    {
        Boolean AutoWidth { set; }
        Single FontScale { set; }
    }
}
