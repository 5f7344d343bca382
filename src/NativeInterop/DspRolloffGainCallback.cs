using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Computes the gain for a distance between the minimum and maximum.
    /// </summary>
    public delegate Core.ResultCode DspRolloffGainCallback(ref Dsp.DspState state, Dsp.RolloffType rolloff, Single distance, Single minDistance, Single maxDistance, out Single gain);
}
