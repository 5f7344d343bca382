/*
 * Groups a status, an activity and lobby data in one struct.
 */
using ms = global::System;

namespace Discord
{
    public struct DiscordRelationshipData
    {
        public DiscordStatus Status;
        public DiscordActivity Activity;
        public DiscordLobbyData Data;
    }
}
