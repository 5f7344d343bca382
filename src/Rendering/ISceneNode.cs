using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    /// <summary>
    /// A node in a tree: its parent can be set and its children enumerated.
    /// </summary>
    public interface ISceneNode
    {
        /// <summary>
        /// Returns an integer and two floats for the given key.
        /// </summary>
        Shared.Triple<Int32, Single, Single> GetRange(NodeKey key);
        RenderMode GetMode(NodeKey key);
        ms.Collections.Generic.IEnumerable<ISceneNode> GetChildren();
        ISceneNode Parent { get; set; }
        Boolean Contains(NodeKey key);
    }
}
