/*
 * Two signed 64-bit values, Start and End.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordTimestamps
    {
        public Int64 Start;
        public Int64 End;
    }
}
