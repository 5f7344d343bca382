/*
 * Three values: No 0, Yes 1 and Ignore 2. No is the default.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordActivityType : int
    {
        No = 0,
        Yes = 1,
        Ignore = 2,
    }
}
