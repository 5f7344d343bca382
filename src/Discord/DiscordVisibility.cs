/*
 * Two values, Private 1 and Public 2. No member has 0.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordVisibility : Int32
    {
        Private = 1,
        Public = 2,
    }
}
