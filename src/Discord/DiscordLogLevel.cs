/*
 * Six values from -2 to 3. Equal is 0 and so the default.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordLogLevel : int
    {
        LessThanOrEqual = -2,
        LessThan = -1,
        Equal = 0,
        GreaterThan = 1,
        GreaterThanOrEqual = 2,
        NotEqual = 3,
    }
}
