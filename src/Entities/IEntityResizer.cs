using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// Each frame PreUpdate runs before the objects are updated and Process when they are drawn.
    /// </summary>
    public interface IEntityResizer : Scripting.IScriptable
    {
        void PreUpdate(Interop2.FrameContext entityEvent);
        void Process(Interop2.FrameContext entityEvent);
    }
}
