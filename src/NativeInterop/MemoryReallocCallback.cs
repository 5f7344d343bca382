/*
 * Delegate taking a pointer, a size, memory flags and a source string; it returns a pointer.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate ms.IntPtr MemoryReallocCallback(ms.IntPtr pointer, UInt32 size, Core.MemoryFlags type, App.Native.NativeString source);
}
