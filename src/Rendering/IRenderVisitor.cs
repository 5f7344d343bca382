using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    /// <summary>
    /// Enter and Leave bracket a render pass.
    /// </summary>
    public interface IRenderVisitor
    {
        void Enter(IRenderPass pass);
        void Leave(IRenderPass pass);
    }
}
