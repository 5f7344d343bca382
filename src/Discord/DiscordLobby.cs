/*
 * Interop struct holding a type, an application id and three strings, each marshalled inline as
 * 128 characters. These are followed by nested timestamps, party, image and assets structs, and a
 * flag.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordLobby
    {
        public DiscordLobbyType Type;
        public Int64 ApplicationId;
        /// <summary>
        /// The nested ByValTStr fields give the whole struct a fixed size, and any text past a
        /// buffer is cut when marshalled.
        /// </summary>
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String LobbySecret;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String LobbyMetadata;
        [ms.Runtime.InteropServices.MarshalAs(ms.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 128)]
        public ms.String State;
        public DiscordTimestamps Timestamps;
        public DiscordParty Party;
        public DiscordImage Image;
        public DiscordAssets Assets;
        public Boolean Instance;
    }
}
