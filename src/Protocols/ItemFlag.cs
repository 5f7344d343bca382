/*
 * Ten states over UInt16, counting up from None at 0. The enum is not marked Flags, so each value
 * is one code, not a bit.
 */
using System;
using ms = global::System;

namespace Protocols
{
    public enum ItemFlag : UInt16
    {
        None,
        Carried,
        Dropped,
        Placed,
        Stacked,
        Locked,
        Hidden,
        Highlighted,
        Burning,
        Destroyed,
    }
}
