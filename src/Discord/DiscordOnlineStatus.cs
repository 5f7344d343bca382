/*
 * Four statuses numbered 0 to 3. Offline is 0 and so the default.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordOnlineStatus : Int32
    {
        Offline = 0,
        Online = 1,
        Idle = 2,
        DoNotDisturb = 3,
    }
}
