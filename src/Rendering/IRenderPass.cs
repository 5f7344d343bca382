/*
 * Receives a scripting context through TrackDirty.
 */
using ms = global::System;

namespace Rendering
{
    public interface IRenderPass
    {
        void TrackDirty(Scripting.Context context);
    }
}
