/*
 * Three platforms numbered 0 to 2. Windows is 0 and so the default.
 */
using ms = global::System;

namespace Core
{
    public enum PlatformKind : int
    {
        Windows = 0,
        Mac = 1,
        Linux = 2,
    }
}
