using System;
using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Stored in one byte; one value per kind of tile connection.
    /// </summary>
    public enum BlendMode : Byte
    {
        Bridge,
        Grass,
        Property,
        TrackHorizontal,
        TrackLeftUp,
        TrackLeftDown,
        TrackUpRight,
        TrackDownRight,
        TrackVertical,
        Rock,
        Barrel,
        Breakable,
        Wood,
        Stone,
        Saturation,
        Luminosity,
    }
}
