/*
 * Holds integer constants for window bit sizes, status codes and buffer sizes. Ok is 0, StreamEnd
 * is 1, NeedDictionary is 2 and the errors are negative.
 */
using System;
using ms = global::System;

namespace Core
{
    public static class CompressionCodes
    {
        public const Int32 MaxWindowBits = 15;
        public const Int32 DefaultWindowBits = 15;
        public const Int32 Ok = 0;
        public const Int32 StreamEnd = 1;
        public const Int32 NeedDictionary = (1 << 1);
        public const Int32 StreamError = -2;
        public const Int32 DataError = -3;
        public const Int32 BufferError = -5;
        /// <summary>
        /// 1 &lt;&lt; 14 is 16384 and ChunkSize, 1 &lt;&lt; 10, is 1024, so one buffer holds 16
        /// chunks.
        /// </summary>
        public const Int32 BufferSize = (1 << 14);
        public const Int32 ChunkSize = (1 << 10);
    }
}
