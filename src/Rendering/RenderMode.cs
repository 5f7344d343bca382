using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Static is zero and is the default mode.
    /// </summary>
    public enum RenderMode : int
    {
        Static,
        Dynamic,
        Animated,
        Hidden,
    }
}
