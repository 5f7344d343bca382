using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// The values are explicit and not in declaration order; Stone, Blocked and Forest sit
    /// apart at 100, 101 and 200.
    /// </summary>
    public enum CullMode : int
    {
        Water = 3,
        Sand = 1,
        Road = 2,
        Forest = 200,
        Stone = 100,
        Blocked = 101,
    }
}
