/*
 * Gives an unsigned 64-bit id and a name.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    public interface IItemSource
    {
        UInt64 GetId();
        ms.String GetName();
    }
}
