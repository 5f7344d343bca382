using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Fills a surround mix matrix from the source to the target speaker mode.
    /// </summary>
    public delegate Core.ResultCode DspSumSurroundCallback(ref App.NativeLayouts.NativeRange state, Int32 sourceMode, Int32 targetMode, Single direction, Single extent, Single rotation, Single lowFrequencyGain, Single overallGain, Int32 matrixHop, ms.IntPtr matrix, UInt32 flags);
}
