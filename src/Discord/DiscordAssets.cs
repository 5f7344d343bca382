/*
 * Holds three strings, Match, Join and Spectate, each marshalled inline as a fixed 128-character
 * buffer. The struct therefore has a fixed native size, and longer strings are cut.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordAssets
    {
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Match;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Join;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Spectate;
    }
}
