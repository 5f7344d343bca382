using System;
using ms = global::System;

namespace NativeInterop
{
    /// <summary>
    /// Processes input buffers into output buffers for the given operation.
    /// </summary>
    public delegate Core.ResultCode DspProcessCallback(ref Dsp.DspState state, UInt32 length, ref Native.BufferArray inputBuffers, ref Native.BufferArray outputBuffers, Boolean inputsIdle, Native.ProcessOperation operation);
}
