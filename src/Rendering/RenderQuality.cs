using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Quality levels ordered from lowest to ultra. Tiles also report one as their kind: terrain
    /// Low to High by biome, Rock for rocks, Block for blocks and props, Standard for craters and
    /// BackgroundEffect for see-through tiles.
    /// </summary>
    public enum RenderQuality : int
    {
        Lowest,
        Low,
        Medium,
        High,
        Ultra,
        Rock,
        Block,
        Standard,
        BackgroundEffect,
    }
}
