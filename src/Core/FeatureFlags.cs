/*
 * UInt32 bit flags that callers combine with bitwise OR. Default is 0 and sets no bit, and
 * LoopOff, LoopNormal and LoopBidi take the three lowest bits.
 */
using System;
using ms = global::System;

namespace Core
{
    [ms.Flags]
    public enum FeatureFlags : UInt32
    {
        Default = 0,
        LoopOff = 1,
        LoopNormal = 2,
        LoopBidi = 4,
        TwoD = (1 << 3),
        ThreeD = (1 << 4),
        CreateStream = (1 << 7),
        CreateSample = (1 << 8),
        CreateCompressedSample = (1 << 9),
        OpenUser = (1 << 10),
        OpenMemory = (1 << 11),
        /// <summary>
        /// Declared out of bit order: bit 28 sits between bits 11 and 12, and IgnoreTags, at bit
        /// 25, follows bit 30.
        /// </summary>
        OpenMemoryPoint = (1 << 28),
        OpenRaw = (1 << 12),
        OpenOnly = (1 << 13),
        AccurateTime = (1 << 14),
        MpegSearch = (1 << 15),
        NonBlocking = (1 << 16),
        Unique = (1 << 17),
        HeadRelative3D = (1 << 18),
        WorldRelative3D = (1 << 19),
        InverseRolloff3D = (1 << 20),
        LinearRolloff3D = (1 << 21),
        LinearSquareRolloff3D = (1 << 22),
        InverseTaperedRolloff3D = (1 << 23),
        CustomRolloff3D = (1 << 26),
        IgnoreGeometry3D = (1 << 30),
        IgnoreTags = (1 << 25),
        LowMemory = (1 << 27),
        /// <summary>
        /// Written as 1u &lt;&lt; 31 because 1 &lt;&lt; 31 is a negative Int32 constant, which
        /// cannot convert to the UInt32 underlying type.
        /// </summary>
        VirtualPlayFromStart = (1u << 31),
    }
}
