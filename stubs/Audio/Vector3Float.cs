// Moved from src/Core: the audio engine's own layout, used by the audio stand-in (stubs/Audio) and by App/Native.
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
