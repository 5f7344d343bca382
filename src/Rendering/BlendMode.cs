using System;
using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Stored in one byte; Normal is zero and is the default.
    /// </summary>
    public enum BlendMode : Byte
    {
        Normal,
        Additive,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion,
        Hue,
        Saturation,
        Luminosity,
    }
}
