/*
 * Holds four strings, two image and text pairs, each marshalled inline as a fixed 128-character
 * buffer.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordParty
    {
        /// <summary>
        /// Each ByValTStr field embeds its characters in the struct. The four fields take fixed
        /// space, and longer text is cut.
        /// </summary>
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String LargeImage;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String LargeText;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String SmallImage;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String SmallText;
    }
}
