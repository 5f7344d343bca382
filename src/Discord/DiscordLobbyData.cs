/*
 * Pairs an online status with a lobby.
 */
using ms = global::System;

namespace Discord
{
    public struct DiscordLobbyData
    {
        public DiscordOnlineStatus Status;
        public DiscordLobby Lobby;
    }
}
