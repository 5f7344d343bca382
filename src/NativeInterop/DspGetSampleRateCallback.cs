/*
 * Delegate passing a UInt32 sample rate by reference.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspGetSampleRateCallback(ref App.NativeLayouts.NativeRange state, ref UInt32 rate);
}
