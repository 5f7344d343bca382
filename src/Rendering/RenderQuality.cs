using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Quality levels ordered from lowest to ultra.
    /// </summary>
    public enum RenderQuality : int
    {
        Lowest,
        Low,
        Medium,
        High,
        Ultra,
    }
}
