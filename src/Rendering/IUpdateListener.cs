/*
 * Updates, given the frame context.
 */
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Rendering
{
    public interface IUpdateListener
    {
        void Update(Interop2.FrameContext frame);
    }
}
