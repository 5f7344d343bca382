using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// An element the scene renderer steps each frame: PreUpdate before the composites are
    /// visited, Process after.
    /// </summary>
    public interface IEntityResizer : Scripting.IScriptable
    {
        void PreUpdate(Interop2.FrameContext entityEvent);
        void Process(Interop2.FrameContext entityEvent);
    }
}
