/*
 * Eight depth comparison modes numbered 0 to 7. None is 0 and so the default.
 */
using ms = global::System;

namespace Core
{
    public enum DepthMode : int
    {
        None = 0,
        Less = 1,
        LessEqual = 2,
        Equal = 3,
        Greater = 4,
        GreaterEqual = 5,
        NotEqual = 6,
        Always = 7,
    }
}
