/*
 * A single kind, User, with the value 0.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordImageKind : Int32
    {
        User = 0,
    }
}
