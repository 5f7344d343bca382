/*
 * Delegate given the state and an integer stage.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspSystemMixCallback(ref App.NativeLayouts.NativeRange state, Int32 stage);
}
