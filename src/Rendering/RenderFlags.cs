using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Bit flags: shadows and blending use bits 2 to 5; layer uses bits 28 and 29, sort bits 30 and
    /// 31.
    /// </summary>
    public enum RenderFlags : uint
    {
        None = 0u,
        CastShadows = 4u,
        ReceiveShadows = 8u,
        Transparent = 16u,
        Additive = 32u,
        /// <summary>
        /// Key of the dash emitter a worker uses, in a ValueStore (WithKey adds the worker's bits).
        /// </summary>
        DashEmitter = 64u,
        /// <summary>
        /// SortDefault and LayerDefault are zero, so they equal None and cannot be tested as bits.
        /// </summary>
        SortDefault = 0u,
        SortFront = 1073741824u,
        SortBack = 2147483648u,
        /// <summary>
        /// SortMask is 0xC0000000 and LayerMask is 0x30000000; mask before comparing against a sort
        /// or layer value.
        /// </summary>
        SortMask = 3221225472u,
        LayerDefault = 0u,
        LayerFirst = 268435456u,
        LayerSecond = 536870912u,
        LayerMask = 805306368u,
        /// <summary>
        /// Key under which the puzzle board's serialized state is shared through the value store.
        /// </summary>
        Board = 1u,
    }
}
