using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// A behavior that is activated and deactivated by entity events.
    /// </summary>
    public interface IEntityBehavior : Scripting.IScriptable, Rendering.IRenderVisitor
    {
        void Activate(Interop2.FrameContext entityEvent);
        void Deactivate(Interop2.FrameContext entityEvent);
    }
}
