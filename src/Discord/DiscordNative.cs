/*
 * Holds the native library name as a compile-time constant string.
 */
using System;
using ms = global::System;

namespace Discord
{
    internal static class DiscordNative
    {
        public const ms.String LibraryName = "discord_game_sdk";
    }
}
