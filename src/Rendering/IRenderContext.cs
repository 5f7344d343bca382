using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    using Statistics;

    /// <summary>
    /// Applies a statistics context.
    /// </summary>
    public interface IRenderContext
    {
        void Apply(StatisticsContext context);
    }
}
