/*
 * UInt32 memory type bits. Normal is 0, and All, UInt32.MaxValue, sets every bit, Persistent (1 <<
 * 21, 2097152) included.
 */
using System;
using ms = global::System;

namespace Core
{
    [ms.Flags]
    public enum MemoryFlags : UInt32
    {
        Normal = 0,
        StreamFile = 1,
        StreamDecode = 2,
        SampleData = 4,
        DspBuffer = 8,
        Plugin = 16,
        Persistent = (1 << 21),
        All = UInt32.MaxValue
    }
}
