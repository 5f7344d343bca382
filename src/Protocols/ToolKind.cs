using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Tool kinds; None is zero and means no tool. Match reports also use it for how a match
    /// ended: Standard, Quick (a finished quick match), Quit or Restart.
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
        Standard,
        Quick,
        Quit,
        Restart,
    }
}
