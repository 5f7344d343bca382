/*
 * Two values, String 1 and Number 2. No member has 0.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordSearchCast : Int32
    {
        String = 1,
        Number = 2,
    }
}
