using System;

namespace NativeInterop
{
    /// <summary>
    /// A colour as four floats, red first.
    /// </summary>
    public struct ColorValue
    {
        public Single R;
        public Single G;
        public Single B;
        public Single A;
    }

    /// <summary>
    /// An axis-aligned box by its corners.
    /// </summary>
    public struct BoundsInfo
    {
        public Single MinX;
        public Single MinY;
        public Single MinZ;
        public Single MaxX;
        public Single MaxY;
        public Single MaxZ;
    }

    /// <summary>
    /// A ray by its origin and direction.
    /// </summary>
    public struct RayInfo
    {
        public Single OriginX;
        public Single OriginY;
        public Single OriginZ;
        public Single DirectionX;
        public Single DirectionY;
        public Single DirectionZ;
    }
}
