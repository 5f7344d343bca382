using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// Places the entity in response to an event.
    /// </summary>
    public interface IEntityPlacer : Scripting.IScriptable, Rendering.IRenderVisitor
    {
        void Place(Interop2.FrameContext entityEvent);
    }
}
