/*
 * Delegate setting an indexed Int32 value.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSetIntCallback(ref App.NativeLayouts.NativeRange state, Int32 index, Int32 value);
}
