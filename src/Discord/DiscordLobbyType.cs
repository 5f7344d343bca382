/*
 * Four types numbered 0 to 3. Playing is 0 and so the default.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordLobbyType : int
    {
        Playing = 0,
        Streaming = 1,
        Listening = 2,
        Watching = 3,
    }
}
