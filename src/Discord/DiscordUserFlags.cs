/*
 * Four values numbered 1 to 4. No member has 0, the default.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordUserFlags : int
    {
        Application = 1,
        Dlc = 2,
        Consumable = 3,
        Bundle = 4,
    }
}
