/*
 * Delegate passing a UInt32 position alongside the state.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSetPositionCallback(ref App.NativeLayouts.NativeRange state, UInt32 position);
}
