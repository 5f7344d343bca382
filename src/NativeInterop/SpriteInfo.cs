/*
 * A count with two native pointers, Data and Names.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public struct SpriteInfo
    {
        public Int32 Count;
        public ms.IntPtr Data;
        public ms.IntPtr Names;
    }
}
