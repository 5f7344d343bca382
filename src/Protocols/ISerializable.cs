/*
 * Writes to a BinaryWriter and reads from a BinaryReader.
 */
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    public interface ISerializable
    {
        void Write(ms.IO.BinaryWriter writer);
        void Read(ms.IO.BinaryReader reader);
    }
}
