/*
 * Mirrors connection settings from an IController into fields. The constructor copies them once,
 * and ReloadSettings flushes the controller and copies them again through the same setters.
 * ReloadSettings clears the paused flag unless the new state is Error or Ack. Shutdown sets the
 * closing flag, pauses the client and finishes the active GameApp screen.
 */
using System;
using GameEngine;
using Statistics;

namespace Callbacks
{
    public class NetworkClient
    {
        private PacketKind state;
        private bool isConnected;
        private int attempts;
        private bool isHandshaking;
        private int timeoutSeconds;
        private ServerEntry serverInfo;
        private bool isPaused;
        private bool isClosing;
        private IController controller;

        public bool GetIsConnected()
        {
            return this.isConnected;
        }

        private void SetIsConnected(bool q)
        {
            this.isConnected = q;
        }

        public PacketKind GetState()
        {
            return this.state;
        }

        public void SetState(PacketKind q)
        {
            // The comparison keeps repeated sets of the same state silent, so the old and new
            // values are logged once per real change.
            if (this.state != q)
            {
                Console.WriteLine("NetworkClientState set to '{0}' (was '{1}')", q, this.state);
                this.state = q;
            }
        }

        public int GetAttempts()
        {
            return this.attempts;
        }

        private void SetAttempts(int q)
        {
            this.attempts = q;
        }

        public bool GetIsHandshaking()
        {
            return this.isHandshaking;
        }

        private void SetIsHandshaking(bool q)
        {
            this.isHandshaking = q;
        }

        public int GetTimeoutSeconds()
        {
            return this.timeoutSeconds;
        }

        private void SetTimeoutSeconds(int q)
        {
            this.timeoutSeconds = q;
        }

        public ServerEntry GetServerInfo()
        {
            return this.serverInfo;
        }

        private void SetServerInfo(ServerEntry q)
        {
            this.serverInfo = q;
        }

        public bool GetIsPaused()
        {
            return this.isPaused;
        }

        internal void SetIsPaused(bool q)
        {
            this.isPaused = q;
        }

        public bool GetIsClosing()
        {
            return this.isClosing;
        }

        internal void SetIsClosing(bool q)
        {
            this.isClosing = q;
        }

        /// <summary>
        /// q must be non-null, since it is called at once and kept for ReloadSettings.
        /// </summary>
        public NetworkClient(IController q)
        {
            this.controller = q;
            this.SetIsConnected(q.HasPending());
            this.SetState(q.GetPacketKind());
            this.SetAttempts(q.GetTimeout());
            this.SetTimeoutSeconds(q.GetPriority());
            this.SetIsHandshaking(q.IsReady());
            this.SetServerInfo(q.CreateView());
        }

        public void ReloadSettings()
        {
            // Flush runs before the reads, so the copied values are the ones the controller holds
            // after flushing.
            this.controller.Flush();
            this.SetIsConnected(this.controller.HasPending());
            this.SetState(this.controller.GetPacketKind());
            this.SetAttempts(this.controller.GetTimeout());
            this.SetTimeoutSeconds(this.controller.GetPriority());
            this.SetIsHandshaking(this.controller.IsReady());
            this.SetServerInfo(this.controller.CreateView());
            // This only clears the pause. In Error or Ack the flag keeps its old value, so a
            // client paused by Shutdown stays paused.
            if (this.GetState() != PacketKind.Error && this.GetState() != PacketKind.Ack)
            {
                this.SetIsPaused(false);
            }
        }

        /// <summary>
        /// q becomes the closing flag and the client is always paused; within this class, only
        /// ReloadSettings clears that pause.
        /// </summary>
        internal void Shutdown(bool q)
        {
            this.SetIsClosing(q);
            this.SetIsPaused(true);
            GameApp.GetActiveScreen().Finish();
        }
    }
}
