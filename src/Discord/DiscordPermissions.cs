/*
 * Values 2, 4, 64, 128 and 256, each a single bit. None of them is 0.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordPermissions : Int32
    {
        Partner = 2,
        HypeSquadEvents = 4,
        HypeSquadHouse1 = 64,
        HypeSquadHouse2 = 128,
        HypeSquadHouse3 = 256,
    }
}
