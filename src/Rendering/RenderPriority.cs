/*
 * Values are not in declaration order: Low is 1, Normal 2, High 3 and Highest 4.
 */
using ms = global::System;

namespace Rendering
{
    public enum RenderPriority : int
    {
        Normal = 2,
        High = 3,
        Low = 1,
        Highest = 4,
    }
}
