/*
 * Same signature as DspCreateCallback and DspResetCallback, yet a distinct delegate type.
 */
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode NativeHandler(ref App.NativeLayouts.NativeRange state);
}
