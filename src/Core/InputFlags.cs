/*
 * Speaker bits from FrontLeft at 1 to BackCenter at 256, plus named layouts that combine them.
 */
using System;
using ms = global::System;

namespace Core
{
    [ms.Flags]
    public enum InputFlags : UInt32
    {
        FrontLeft = 1,
        FrontRight = 2,
        FrontCenter = 4,
        LowFrequency = 8,
        SurroundLeft = 16,
        SurroundRight = 32,
        BackLeft = 64,
        BackRight = 128,
        BackCenter = 256,
        /// <summary>
        /// Each layout is a sum of speaker bits. Stereo 3 is 1+2, Quad 51 is 1+2+16+32, and
        /// SevenPointOne 255 covers bits 0 to 7 but not BackCenter.
        /// </summary>
        Mono = 1,
        Stereo = 3,
        Lrc = 7,
        Quad = 51,
        Surround = 55,
        FivePointOne = 63,
        FivePointOneRears = 207,
        SevenPointZero = 247,
        SevenPointOne = 255,
    }
}
