/*
 * Delegate with a target mode, a direction, an extent and a low frequency gain, plus a matrix
 * pointer and its hop.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspPanMonoCallback(ref App.NativeLayouts.NativeRange state, Int32 targetMode, Single direction, Single extent, Single lowFrequencyGain, Int32 matrixHop, ms.IntPtr matrix);
}
