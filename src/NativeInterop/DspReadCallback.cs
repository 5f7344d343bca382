/*
 * Delegate with input and output pointers, a length, an input channel count and an output channel
 * count by reference.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspReadCallback(ref App.NativeLayouts.NativeRange state, ms.IntPtr inputBuffer, ms.IntPtr outputBuffer, UInt32 length, Int32 inputChannels, ref Int32 outputChannels);
}
