/*
 * Ok is 0, and every other code is negative, from -1 down to -5.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public enum ReturnCode : Int32
    {
        Ok = 0,
        FileError = -1,
        StreamError = -2,
        DataError = -3,
        MemoryError = -4,
        BufferError = -5,
    }
}
