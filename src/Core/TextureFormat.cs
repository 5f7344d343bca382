/*
 * Three texture formats: Rgba 0, the default, then Dxt1 1 and Dxt5 2.
 */
using ms = global::System;

namespace Core
{
    public enum TextureFormat : int
    {
        Rgba = 0,
        Dxt1 = 1,
        Dxt5 = 2,
    }
}
