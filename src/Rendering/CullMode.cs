using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// The values are explicit and not in declaration order; Frustum, Occlusion and Custom sit
    /// apart at 100, 101 and 200.
    /// </summary>
    public enum CullMode : int
    {
        Back = 3,
        None = 1,
        Front = 2,
        Custom = 200,
        Frustum = 100,
        Occlusion = 101,
    }
}
