/*
 * Reports whether it is finished and gives a key. It also gets or records a pair of UInt64 values.
 */
using System;
using ms = global::System;

namespace Rendering
{
    public interface IRenderTargetProvider
    {
        Boolean IsFinished();
        UInt64 GetKey();
        Effects.Pair<UInt64, UInt64> GetRecord();
        void Record(Effects.Pair<UInt64, UInt64> size);
    }
}
