/*
 * Internal codes built on Base 1950: Timeout is Base plus 1 and Aborted is Base plus 2.
 */
using ms = global::System;

namespace Core
{
    internal enum ErrorCode : int
    {
        Base = 1950,
        Timeout = 1951,
        Aborted = 1952,
    }
}
