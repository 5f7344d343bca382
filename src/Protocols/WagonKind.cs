using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Wagon categories; None is zero and is what a default value holds.
    /// </summary>
    public enum WagonKind : Int32
    {
        None,
        Engine,
        Storage,
        Crafter,
        WaterTank,
        Dynamite,
        Caboose,
        Special,
    }
}
