/*
 * Delegate given an idle flag, a length, an input channel mask, an input channel count and a
 * speaker mode.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspShouldProcessCallback(ref App.NativeLayouts.NativeRange state, Boolean inputsIdle, UInt32 length, Core.InputFlags inputMask, Int32 inputChannels, Core.ScreenMode speakerMode);
}
