/*
 * Interop struct with an id, a visibility, an owner id, a user name marshalled inline as 128
 * characters, a capacity and a lock flag.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordUser
    {
        public Int64 Id;
        public DiscordVisibility Visibility;
        public Int64 OwnerId;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String Username;
        public UInt32 Capacity;
        public Boolean Locked;
    }
}
