/*
 * Three values: None 0, Tier1 1 and Tier2 2.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordResult : int
    {
        None = 0,
        Tier1 = 1,
        Tier2 = 2,
    }
}
