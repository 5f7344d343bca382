using System;
using ms = global::System;

namespace Core
{
    /// <summary>
    /// Three floats.
    /// </summary>
    public struct Vector3Float
    {
        public Single X;
        public Single Y;
        public Single Z;
    }
}
