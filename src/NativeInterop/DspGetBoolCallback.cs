/*
 * Takes an indexed Boolean by reference, plus a pointer for its text.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspGetBoolCallback(ref App.NativeLayouts.NativeRange state, Int32 index, ref Boolean value, ms.IntPtr valueText);
}
