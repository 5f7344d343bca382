/*
 * Handles an event, given the frame context.
 */
using ms = global::System;

namespace Rendering
{
    public interface IEventHandler
    {
        void HandleEvent(Interop2.FrameContext frame);
    }
}
