/*
 * Recycles packet objects and their payload buffers through one static stack that all callers
 * share under a lock. Rent takes or makes a packet and copies a payload into it; Return puts the
 * packet back.
 */
using System;
using System.Collections.Generic;

namespace Callbacks
{
    public class PooledPacket
    {
        public int Channel;
        public ChannelKind MessageType;
        public byte[] Payload;
        public int PayloadLength;

        public static PooledPacket Rent(ChannelKind q, int r, byte[] s, int t)
        {
            PooledPacket packet = null;
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    packet = pool.Pop();
                }
                else
                {
                    packet = new PooledPacket();
                }
            }
            packet.Channel = r;
            packet.MessageType = q;
            // Buffers only grow, to twice the needed length: 100 bytes into an empty packet gives
            // a 200-byte array. Readers must use PayloadLength, not Payload.Length.
            if (packet.Payload == null || packet.Payload.Length < t)
            {
                Array.Resize(ref packet.Payload, t * 2);
            }
            Array.Copy(s, packet.Payload, t);
            packet.PayloadLength = t;
            return packet;
        }

        /// <summary>
        /// Call this once per Rent and stop using the packet afterwards, since the next Rent may
        /// hand it out and overwrite it.
        /// </summary>
        public void Return()
        {
            lock (pool)
            {
                pool.Push(this);
            }
        }

        private PooledPacket()
        {
        }

        private static Stack<PooledPacket> pool = new Stack<PooledPacket>();
    }
}
