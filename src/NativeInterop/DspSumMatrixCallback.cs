using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Fills a mono or stereo mix matrix for the source speaker mode.
    /// </summary>
    public delegate Core.ResultCode DspSumMatrixCallback(ref App.NativeLayouts.NativeRange state, Int32 sourceMode, Single lowFrequencyGain, Single overallGain, Int32 matrixHop, ms.IntPtr matrix);
}
