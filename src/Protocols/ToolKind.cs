using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Tool kinds; None is zero and means no tool.
    /// </summary>
    public enum ToolKind : Int32
    {
        None,
        Pickaxe,
        Axe,
        Bucket,
        Dynamite,
        Shield,
        Bolt,
        Track,
    }
}
