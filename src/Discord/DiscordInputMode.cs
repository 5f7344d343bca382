/*
 * Two modes: VoiceActivity 0, the default, and PushToTalk 1.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordInputMode : Int32
    {
        VoiceActivity = 0,
        PushToTalk = 1,
    }
}
