/*
 * Delegate taking a length, input and output buffer arrays by reference, an idle flag for the
 * inputs and an operation. It returns a ResultCode.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public delegate Core.ResultCode DspProcessCallback(ref App.NativeLayouts.NativeRange state, UInt32 length, ref App.NativeLayouts.BufferArray inputBuffers, ref App.NativeLayouts.BufferArray outputBuffers, Boolean inputsIdle, App.NativeLayouts.ProcessOperation operation);
}
