using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    using Statistics;

    /// <summary>
    /// Prepares for a frame with its update context (renderers pass their frame context).
    /// </summary>
    public interface IRenderContext
    {
        void Prepare(Statistics.UpdateContext context);
    }
}
