/*
 * Draws, given the frame context.
 */
using ms = global::System;

namespace Rendering
{
    public interface IEventListener
    {
        void Draw(Interop2.FrameContext frame);
    }
}
