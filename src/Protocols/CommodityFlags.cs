using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    /// <summary>
    /// Bit flags a worker carries as boosts: one bit per animal species riding in a milk wagon
    /// (Cow, Camel, Walrus, Pufferfish, Blob), two the buff wagon hands out, and Extra the top bit.
    /// </summary>
    [ms.Flags]
    public enum CommodityFlags : Byte
    {
        None = 0,
        Cow = 1,
        Camel = 2,
        Walrus = 4,
        Pufferfish = 8,
        Blob = 16,
        SecondOutput = 32,
        ThirdOutput = 64,
        Extra = 128,
        /// <summary>
        /// AllOutputs is 16+32+64 = 112.
        /// </summary>
        AllOutputs = 112,
        /// <summary>
        /// Each slot joins one input to one output: FirstSlot is 1+16, SecondSlot 2+32, ThirdSlot
        /// 4+64.
        /// </summary>
        ThirdSlot = 68,
        SecondSlot = 34,
        FirstSlot = 17,
        /// <summary>
        /// InputsAndExtra is 1+2+4+8+128 = 143; DefaultInputs is 1+2+8 = 11, which leaves out the
        /// third input.
        /// </summary>
        InputsAndExtra = 143,
        DefaultInputs = 11,
    }
}
