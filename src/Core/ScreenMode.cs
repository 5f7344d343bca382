/*
 * Ten modes numbered 0 to 9. Default is 0, and Max, at 9, comes after every other member.
 */
using ms = global::System;

namespace Core
{
    public enum ScreenMode : int
    {
        Default = 0,
        Raw = 1,
        Mono = 2,
        Stereo = 3,
        Quad = 4,
        Surround = 5,
        FivePointOne = 6,
        SevenPointOne = 7,
        SevenPointOnePointFour = 8,
        Max = 9,
    }
}
