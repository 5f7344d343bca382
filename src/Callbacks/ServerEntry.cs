/*
 * Plain data for one server listing, filled by callers without checks. ToString shows the name,
 * players over maximum and visibility, e.g. "Arena(3/8, visible=True)".
 */
using GameEngine;

namespace Callbacks
{
    public class ServerEntry
    {
        public int Latency;
        public int RetryCount;
        public int MaxPlayers;
        public int PlayerCount;
        public string ServerName;
        public bool IsVisible;
        public bool IsPrivate;
        public string Address;
        public int Port;
        public GameMode Mode;
        public RunState Connection;
        public FailureCode Status;

        public override string ToString()
        {
            return this.ServerName + "(" + this.PlayerCount.ToString() + "/" + this.MaxPlayers.ToString() + ", visible=" + this.IsVisible.ToString() + ")";
        }
    }
}
