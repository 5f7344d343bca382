/*
 * Internal flush kinds with explicit values 0, 2, 3, 4 and 6. No member has 1 or 5.
 */
using ms = global::System;

namespace Core
{
    internal enum ChunkKind : int
    {
        NoFlush = 0,
        SyncFlush = 2,
        FullFlush = 3,
        Finish = 4,
        Trees = 6,
    }
}
