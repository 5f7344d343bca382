/*
 * Overlays four structs at offset 0 using explicit layout, so all four share the same memory.
 */
using ms = global::System;

namespace NativeInterop
{
    [ms.Runtime.InteropServices.StructLayout(ms.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct MathUnion
    {
        /// <summary>
        /// Writing one field overwrites the bytes the other fields read. The struct is as large as
        /// its largest member.
        /// </summary>
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public ColorPoint Point;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public BoundsInfo Bounds;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public PickResult Pick;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public RayInfo Ray;
    }
}
