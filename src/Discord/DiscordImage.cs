/*
 * An id string marshalled inline as 128 characters, followed by a DiscordPartySize value.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordImage
    {
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Id;
        public DiscordPartySize Size;
    }
}
