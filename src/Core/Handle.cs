/*
 * Pairs an AudioChannel kind with a native pointer, both held in private fields.
 */
using System;
using ms = global::System;

namespace Core
{
    public struct Handle
    {
        AudioChannel Kind;
        ms.IntPtr Pointer;
    }
}
