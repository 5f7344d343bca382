using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// An element the scene renderer draws in four passes each frame: its base, its mask, its
    /// stencil and its overlay.
    /// </summary>
    public interface IEntityRotator : Scripting.IScriptable
    {
        void DrawBase(Interop2.FrameContext entityEvent);
        void DrawMask(Interop2.FrameContext entityEvent);
        void DrawStencil(Interop2.FrameContext entityEvent);
        void DrawOverlay(Interop2.FrameContext entityEvent);
    }
}
