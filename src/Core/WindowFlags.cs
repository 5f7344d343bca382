/*
 * Bits in three groups: values 1, 2 and 4, then bits 8 to 11 and bits 16 to 18.
 */
using System;
using ms = global::System;

namespace Core
{
    [ms.Flags]
    public enum WindowFlags : UInt32
    {
        None = 0,
        /// <summary>
        /// Flags from different groups OR together. For example, Error | TypeFile is 1 + 512 = 513.
        /// </summary>
        Error = 1,
        Warning = 2,
        Log = 4,
        TypeMemory = (1 << 8),
        TypeFile = (1 << 9),
        TypeCodec = (1 << 10),
        TypeTrace = (1 << 11),
        DisplayTimestamps = (1 << 16),
        DisplayLineNumbers = (1 << 17),
        DisplayThread = (1 << 18),
    }
}
