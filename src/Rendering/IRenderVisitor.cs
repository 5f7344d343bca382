using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    /// <summary>
    /// AddListener and RemoveListener bracket a render pass; GetBounds is the area it is indexed by.
    /// </summary>
    public interface IRenderVisitor
    {
        void AddListener(IRenderPass pass);
        void RemoveListener(IRenderPass pass);
        p.BoundingBox GetBounds();
    }
}
