/*
 * Two action kinds, Join 1 and Spectate 2. No member has 0, the default.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordActionKind : Int32
    {
        Join = 1,
        Spectate = 2,
    }
}
