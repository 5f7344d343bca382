/*
 * Two unsigned 32-bit numbers, Major and Minor.
 */
using System;
using ms = global::System;

namespace Discord
{
    public struct DiscordVersion
    {
        public UInt32 Major;
        public UInt32 Minor;
    }
}
