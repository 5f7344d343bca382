/*
 * Holds one player's network state and serializes a fixed subset of it for ISerializable. Only the
 * id, index, team, the X and Y of Position, and State are sent. PlayerName, IsMaster, PersistentId
 * and IsLocal stay local, and Read leaves them untouched.
 */
using Microsoft.Xna.Framework;
using GameEngine.Network;
using System.IO;
using Protocols;
using Statistics;

namespace Profiles
{
    public class PlayerInfo : ISerializable
    {
        public short PlayerIndex;
        public Vector3 Position;
        public byte Team;
        public int PlayerId;
        public string PlayerName;
        public bool IsMaster;
        public int PersistentId;
        public bool IsLocal;
        public NetworkPlayerState State;

        /// <summary>
        /// Must read fields in exactly the order Write writes them: int32 id, int16 index, byte
        /// team, X, Y, byte state.
        /// </summary>
        public void Read(BinaryReader q)
        {
            this.PlayerId = q.ReadInt32();
            this.PlayerIndex = q.ReadInt16();
            this.Team = q.ReadByte();
            float x = q.ReadSingle();
            float y = q.ReadSingle();
            // Z is never sent, so every position that is read has Z = 0.
            float z = 0f;
            this.Position = new Vector3(x, y, z);
            this.State = (NetworkPlayerState)q.ReadByte();
        }

        public void Write(System.IO.BinaryWriter q)
        {
            q.Write(this.PlayerId);
            q.Write(this.PlayerIndex);
            q.Write(this.Team);
            // Read takes each coordinate back with ReadSingle, so this writer must emit four bytes
            // per value to keep the fields after it aligned.
            NetSerializers.WriteFloatBits(q, this.Position.X);
            NetSerializers.WriteFloatBits(q, this.Position.Y);
            // State is sent as one byte, so its enum values must lie in the range 0–255.
            q.Write((byte)this.State);
        }

        public override string ToString()
        {
            return this.PlayerIndex.ToString() + "(pn=" + this.PlayerName + ", lcl=" + this.IsLocal.ToString() + "isMaster=" + this.IsMaster.ToString() + ", id=" + this.PlayerId.ToString() + ", pid=" + this.PersistentId.ToString() + " s=" + this.State.ToString() + " team=" + this.Team.ToString() + ")";
        }
    }
}
