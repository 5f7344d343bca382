/*
 * Four levels numbered 1 to 4. None of them is 0, the default value.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordFlags : int
    {
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
    }
}
