/*
 * Four values numbered 0 to 3. Local is the default 0.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordRelationship : int
    {
        Local = 0,
        Default = 1,
        Extended = 2,
        Global = 3,
    }
}
