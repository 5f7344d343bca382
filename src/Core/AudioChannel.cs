/*
 * Names three channel kinds numbered 0 to 2, with Max as 3.
 */
using ms = global::System;

namespace Core
{
    public enum AudioChannel : int
    {
        Output = 0,
        Codec = 1,
        Dsp = 2,
        Max = 3,
    }
}
