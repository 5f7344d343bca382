using System;
using ms = global::System;

namespace Rendering
{
    /// <summary>
    /// A render target with a 64-bit id and a size given as a pair.
    /// </summary>
    public interface IRenderTargetProvider
    {
        Boolean IsReady { get; }
        UInt64 TargetId { get; }
        Shared.Pair<UInt64, UInt64> Size { get; }
        void Resize(Shared.Pair<UInt64, UInt64> size);
    }
}
