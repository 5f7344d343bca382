/*
 * Five kinds numbered 0 to 4. Effect is the default.
 */
using ms = global::System;

namespace NativeInterop
{
    public enum SoundKind : int
    {
        Effect = 0,
        Music = 1,
        Voice = 2,
        Ambient = 3,
        Interface = 4,
    }
}
