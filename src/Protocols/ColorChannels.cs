/*
 * Four bytes for red, green, blue and alpha, in that field order.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    public struct ColorChannels
    {
        public Byte Red;
        public Byte Green;
        public Byte Blue;
        public Byte Alpha;
    }
}
