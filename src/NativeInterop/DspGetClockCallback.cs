/*
 * Delegate returning a clock, an offset and a length through out parameters.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspGetClockCallback(ref App.NativeLayouts.NativeRange state, out UInt64 clock, out UInt32 offset, out UInt32 length);
}
