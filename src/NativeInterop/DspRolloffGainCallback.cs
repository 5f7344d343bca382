/*
 * Delegate taking a rolloff type and a distance with its minimum and maximum. It gives the gain
 * back through an out parameter.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspRolloffGainCallback(ref App.NativeLayouts.NativeRange state, App.NativeLayouts.RolloffType rolloff, Single distance, Single minDistance, Single maxDistance, out Single gain);
}
