using System;
using ms = global::System;
using p = Microsoft.Xna.Framework;

namespace Protocols
{
    /// <summary>
    /// Bit flags: the four inputs take the low four bits, the three outputs bits 4 to 6, and Extra
    /// the top bit.
    /// </summary>
    [ms.Flags]
    public enum CommodityFlags : Byte
    {
        None = 0,
        FirstInput = 1,
        SecondInput = 2,
        ThirdInput = 4,
        FourthInput = 8,
        FirstOutput = 16,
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
