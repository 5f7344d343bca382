/*
 * Like the mono pan delegate, with a rotation parameter added before the low frequency gain.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspPanStereoCallback(ref App.NativeLayouts.NativeRange state, Int32 targetMode, Single direction, Single extent, Single rotation, Single lowFrequencyGain, Int32 matrixHop, ms.IntPtr matrix);
}
