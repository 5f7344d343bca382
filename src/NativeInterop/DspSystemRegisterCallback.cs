/*
 * Delegate taking only the state by reference.
 */
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSystemRegisterCallback(ref App.NativeLayouts.NativeRange state);
}
