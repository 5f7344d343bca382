/*
 * A plain struct of public fields: native pointers, sizes, an offset, an index, and a callback
 * delegate held in Names.
 */
using System;
using ms = global::System;

namespace Core
{
    public struct NativeRecord
    {
        public ms.IntPtr Pointer;
        public UInt32 Size;
        public UInt32 Offset;
        public Int32 Index;
        public ms.IntPtr Buffer;
        public ms.IntPtr Context;
        public UInt32 Length;
        public App.Native.FileAsyncDoneCallback Names;
    }
}
