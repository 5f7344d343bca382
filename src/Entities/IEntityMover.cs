using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// Move handling: BeginMove and EndMove bracket a move.
    /// </summary>
    public interface IEntityMover : Layout.IEntity, Scripting.IScriptable
    {
        Int32 GetSpeed();
        void BeginMove(Interop2.FrameContext entityEvent);
        void EndMove(Interop2.FrameContext entityEvent);
    }
}
