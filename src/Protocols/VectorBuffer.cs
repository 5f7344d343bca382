/*
 * Views one array reference through four array types by placing all four fields at offset 0.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    [ms.Runtime.InteropServices.StructLayout(ms.Runtime.InteropServices.LayoutKind.Explicit)]
    internal struct VectorBuffer
    {
        /// <summary>
        /// No copy or conversion happens. Reading another field sees the same array object that the
        /// last write stored.
        /// </summary>
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public Byte[] Bytes;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public p.Vector3[] Vectors;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public Int16[] Shorts;
        [ms.Runtime.InteropServices.FieldOffset(0)]
        public Int32[] Words;
    }
}
