/*
 * Two modes: Default 0 and NoRequireDiscord 1.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordLobbyMode : Int32
    {
        Default = 0,
        NoRequireDiscord = 1,
    }
}
