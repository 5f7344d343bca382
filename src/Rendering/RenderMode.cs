using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// State of a task: Kept (zero, the default) and Pending leave it running, Reached and Broken
    /// finish it.
    /// </summary>
    public enum RenderMode : int
    {
        Kept,
        Pending,
        Reached,
        Broken,
    }
}
