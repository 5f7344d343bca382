/*
 * Delegate taking only the state by reference.
 */
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspResetCallback(ref App.NativeLayouts.NativeRange state);
}
