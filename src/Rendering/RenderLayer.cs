using System;
using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Stored in one byte; layers run from background up to interface.
    /// </summary>
    public enum RenderLayer : Byte
    {
        Background,
        Terrain,
        Objects,
        Effects,
        Overlay,
        Interface,
    }
}
