/*
 * Delegate setting an indexed Single value.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSetFloatCallback(ref App.NativeLayouts.NativeRange state, Int32 index, Single value);
}
