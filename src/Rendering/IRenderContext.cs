using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    using Statistics;

    /// <summary>
    /// Prepares for a frame with its frame context.
    /// </summary>
    public interface IRenderContext
    {
        void Prepare(Interop2.FrameContext context);
    }
}
