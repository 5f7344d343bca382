using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// Receives entity events.
    /// </summary>
    public interface IEventListener
    {
        void OnEvent(Interop2.FrameContext frame);
    }
}
