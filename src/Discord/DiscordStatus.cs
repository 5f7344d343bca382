/*
 * Six statuses numbered 0 to 5. None is 0 and so the default.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordStatus : int
    {
        None = 0,
        Friend = 1,
        Blocked = 2,
        PendingIncoming = 3,
        PendingOutgoing = 4,
        Implicit = 5,
    }
}
