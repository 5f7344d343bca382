/*
 * Delegate given the state, an index, three pointers and a count; it returns a ResultCode.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspDataCallback(ref App.NativeLayouts.NativeRange state, Int32 index, ms.IntPtr first, ms.IntPtr second, ms.IntPtr third, Int32 count);
}
