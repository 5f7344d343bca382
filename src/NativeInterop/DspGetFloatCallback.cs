/*
 * Same shape as the Boolean getter, but with a Single passed by reference.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspGetFloatCallback(ref App.NativeLayouts.NativeRange state, Int32 index, ref Single value, ms.IntPtr valueText);
}
