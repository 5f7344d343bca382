using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// BeginResize and EndResize bracket a resize.
    /// </summary>
    public interface IEntityResizer : Scripting.IScriptable
    {
        void BeginResize(Interop2.FrameContext entityEvent);
        void EndResize(Interop2.FrameContext entityEvent);
    }
}
