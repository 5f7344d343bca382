/*
 * Two integers, Current and Max.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordPartySize
    {
        public Int32 Current;
        public Int32 Max;
    }
}
