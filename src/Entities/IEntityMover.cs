using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// An object drawn in render layers (GetRenderLayer) with two passes: PlayOpenAnimation draws
    /// it plainly, PlayCloseAnimation draws its highlighted (back) form.
    /// </summary>
    public interface IEntityMover : Scripting.IScriptable
    {
        Int32 GetRenderLayer();
        void PlayOpenAnimation(Interop2.FrameContext entityEvent);
        void PlayCloseAnimation(Interop2.FrameContext entityEvent);
    }
}
