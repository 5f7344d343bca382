using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Entities
{
    /// <summary>
    /// A world-space element the scene renderer draws in two steps each frame (PreDraw, then
    /// Draw), and whose static mesh the model export writes out.
    /// </summary>
    public interface IEntityBehavior : Scripting.IScriptable, Rendering.IRenderVisitor
    {
        void PreDraw(Interop2.FrameContext entityEvent);
        void Draw(Interop2.FrameContext entityEvent);
        Discord.MeshBuilder GetStaticMesh();
    }
}
