/*
 * Three single-precision coordinates followed by a ColorValue.
 */
using System;
using ms = global::System;

namespace NativeInterop
{
    public struct ColorPoint
    {
        public Single X;
        public Single Y;
        public Single Z;
        public ColorValue Color;
    }
}
