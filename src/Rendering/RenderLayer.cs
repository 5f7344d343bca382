using System;
using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Stored in one byte; the category of a map tile.
    /// </summary>
    public enum RenderLayer : Byte
    {
        Tree,
        Rock,
        Mountain,
        Block,
        Crater,
        Plain,
    }
}
