using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// An element the scene renderer completes once a frame after every composite is done.
    /// </summary>
    public interface IEntityPlacer : Scripting.IScriptable, Rendering.IRenderVisitor
    {
        void Complete(Interop2.FrameContext entityEvent);
    }
}
