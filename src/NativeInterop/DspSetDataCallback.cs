/*
 * Delegate passing an indexed block as a pointer and a length.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSetDataCallback(ref App.NativeLayouts.NativeRange state, Int32 index, ms.IntPtr data, UInt32 length);
}
