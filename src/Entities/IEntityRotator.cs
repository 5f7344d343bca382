using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// Drawn by the replay view in its stencil passes: DrawBase, then DrawMask and DrawStencil
    /// under the colorless states, then DrawOverlay with non-premultiplied blending.
    /// </summary>
    public interface IEntityRotator : Scripting.IScriptable
    {
        void DrawBase(Interop2.FrameContext entityEvent);
        void DrawMask(Interop2.FrameContext entityEvent);
        void DrawStencil(Interop2.FrameContext entityEvent);
        void DrawOverlay(Interop2.FrameContext entityEvent);
        void DrawPlaceholder(Interop2.FrameContext entityEvent);
    }
}
