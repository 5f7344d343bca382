// Moved from src/Core: the audio engine's own layout, used by the audio stand-in (stubs/Audio) and by App/Native.
using System;
using ms = global::System;

namespace Core
{
    /// <summary>
    /// Bit flags; Normal is zero and sets none of them.
    /// </summary>
    [ms.Flags]
    public enum CursorFlags : UInt32
    {
        Normal = 0,
        StreamFromUpdate = 1,
        MixFromUpdate = 2,
        RightHanded3D = 4,
        /// <summary>
        /// Channel bits take 8 and 9, profile and other options bits 16 to 21.
        /// </summary>
        ChannelLowpass = (1 << 8),
        ChannelDistanceFilter = (1 << 9),
        ProfileEnable = (1 << 16),
        Vol0BecomesVirtual = (1 << 17),
        GeometryUseClosest = (1 << 18),
        PreferDolbyDownmix = (1 << 19),
        ThreadUnsafe = (1 << 20),
        ProfileMeterAll = (1 << 21),
    }
}
