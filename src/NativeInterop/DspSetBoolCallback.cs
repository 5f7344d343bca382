/*
 * Delegate setting an indexed Boolean, passed by value.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSetBoolCallback(ref App.NativeLayouts.NativeRange state, Int32 index, Boolean value);
}
