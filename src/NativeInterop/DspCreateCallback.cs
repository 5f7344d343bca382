/*
 * Delegate given the state by reference, returning a ResultCode.
 */
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspCreateCallback(ref App.NativeLayouts.NativeRange state);
}
