/*
 * Interop struct holding a start time, three strings marshalled as inline fixed-size character
 * buffers, and an active flag.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordActivity
    {
        public Int64 StartTime;
        /// <summary>
        /// ByValTStr embeds the string in the struct as a 256-character buffer, and longer text is
        /// cut when marshalled.
        /// </summary>
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        public ms.String Details;
        /// <summary>
        /// Only 8 characters wide, so Tag fits just short text.
        /// </summary>
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)]
        public ms.String Tag;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Image;
        public Boolean IsActive;
    }
}
