using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// Rotation handling: BeginRotate and EndRotate bracket a continuous rotate.
    /// </summary>
    public interface IEntityRotator : Scripting.IScriptable
    {
        void RotateLeft(Interop2.FrameContext entityEvent);
        void RotateRight(Interop2.FrameContext entityEvent);
        /// <summary>
        /// Returns the entity to its default rotation.
        /// </summary>
        void ResetRotation(Interop2.FrameContext entityEvent);
        void BeginRotate(Interop2.FrameContext entityEvent);
        void EndRotate(Interop2.FrameContext entityEvent);
    }
}
