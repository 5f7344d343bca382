/*
 * Two kinds: Default 0 and Alternate 1.
 */
using System;
using ms = global::System;

namespace Protocols
{
    public enum SkinKind : Int32
    {
        Default,
        Alternate,
    }
}
