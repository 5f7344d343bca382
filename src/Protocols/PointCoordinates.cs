/*
 * Three integer coordinates: X, Y and Z.
 */
using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    public struct PointCoordinates
    {
        public Int32 X;
        public Int32 Y;
        public Int32 Z;
    }
}
