/*
 * Enumerations for the native audio interop: open states, callback kinds, error-source instance
 * kinds, resamplers, tag kinds and data types, plugin and connection kinds, plus three [Flags]
 * sets. Several end in a Max member one past the last real value, which can serve as a count or an
 * upper bound for range checks, for example OpenState.Max is 8 for states 0 to 7.
 */
using System;

namespace App.Native
{
    public enum OpenState
    {
        Ready = 0,
        Loading = 1,
        Error = 2,
        Connecting = 3,
        Buffering = 4,
        Seeking = 5,
        Playing = 6,
        SetPosition = 7,
        Max = 8
    }

    public enum ChannelControlCallbackType
    {
        End = 0,
        VirtualVoice = 1,
        SyncPoint = 2,
        Occlusion = 3,
        Max = 4
    }

    /// <summary>
    /// Identifies which kind of object raised an error. NativeCursorInfo pairs one of these with
    /// the raw instance pointer and the function name and parameter strings.
    /// </summary>
    public enum ErrorCallbackInstanceType
    {
        None = 0,
        System = 1,
        Channel = 2,
        ChannelGroup = 3,
        ChannelControl = 4,
        Sound = 5,
        SoundGroup = 6,
        Dsp = 7,
        DspConnection = 8,
        Geometry = 9,
        Reverb3D = 10,
        StudioSystem = 11,
        StudioEventDescription = 12,
        StudioEventInstance = 13,
        StudioParameterInstance = 14,
        StudioBus = 15,
        StudioVca = 16,
        StudioBank = 17,
        StudioCommandReplay = 18
    }

    /// <summary>
    /// Each kind owns one bit, so several kinds combine with bitwise OR, for example PreMix |
    /// PostMix is 0x60. All sets every bit of the uint, including bits above 0x1000 that no named
    /// member uses.
    /// </summary>
    [Flags]
    public enum SystemCallbackType : uint
    {
        DeviceListChanged = 0x00000001,
        DeviceLost = 0x00000002,
        MemoryAllocationFailed = 0x00000004,
        ThreadCreated = 0x00000008,
        BadDspConnection = 0x00000010,
        PreMix = 0x00000020,
        PostMix = 0x00000040,
        Error = 0x00000080,
        MidMix = 0x00000100,
        ThreadDestroyed = 0x00000200,
        PreUpdate = 0x00000400,
        PostUpdate = 0x00000800,
        RecordListChanged = 0x00001000,
        All = 0xFFFFFFFF,
    }

    public enum DspResampler
    {
        Default = 0,
        NoInterpolation = 1,
        Linear = 2,
        Cubic = 3,
        Spline = 4,
        Max = 5
    }

    public enum TagType
    {
        Unknown = 0,
        Id3V1 = 1,
        Id3V2 = 2,
        VorbisComment = 3,
        Shoutcast = 4,
        Icecast = 5,
        Asf = 6,
        Midi = 7,
        Playlist = 8,
        Fmod = 9,
        User = 10,
        Max = 11
    }

    public enum SwitchState
    {
        Disabled = 0,
        Enabled = 1
    }

    public enum PluginType
    {
        Output = 0,
        Codec = 1,
        Dsp = 2,
        Max = 3
    }

    public enum DspConnectionType
    {
        Standard = 0,
        Sidechain = 1,
        Send = 2,
        SendSidechain = 3,
        Max = 4
    }

    public enum TagDataType
    {
        Binary = 0,
        Int = 1,
        Float = 2,
        String = 3,
        StringUtf16 = 4,
        StringUtf16BE = 5,
        StringUtf8 = 6,
        Max = 7
    }

    /// <summary>
    /// Bits 0x20 through 0x80 are unassigned; the three Mod units start at 0x100. Because the type
    /// is a flags enum, a mask can request several units at once.
    /// </summary>
    [Flags]
    public enum TimeUnit : uint
    {
        Ms = 0x00000001,
        Pcm = 0x00000002,
        PcmBytes = 0x00000004,
        RawBytes = 0x00000008,
        PcmFraction = 0x00000010,
        ModOrder = 0x00000100,
        ModRow = 0x00000200,
        ModPattern = 0x00000400
    }

    /// <summary>
    /// A driver can be both connected and the default at the same time, which gives the value 3.
    /// </summary>
    [Flags]
    public enum DriverState : uint
    {
        Connected = 0x00000001,
        Default = 0x00000002
    }
}
