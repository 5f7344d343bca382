// Moved from src/Core: the audio engine's own layout, used by the audio stand-in (stubs/Audio) and by App/Native.
using ms = global::System;

namespace Core
{
    /// <summary>
    /// Position, rotation, scale and pivot as float vectors.
    /// </summary>
    public struct Transform3
    {
        public Vector3Float Position;
        public Vector3Float Rotation;
        public Vector3Float Scale;
        public Vector3Float Pivot;
    }
}
