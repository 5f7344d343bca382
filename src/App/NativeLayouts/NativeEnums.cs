namespace App.NativeLayouts
{
    public enum PanStereoMode
    {
        Distributed = 0,
        Discrete = 1
    }

    public enum ToggleMode
    {
        Off = 0,
        On = 1
    }

    public enum EchoParameter
    {
        Delay = 0,
        Feedback = 1,
        DryLevel = 2,
        WetLevel = 3
    }

    /// <summary>
    /// Channel0 to Channel15 are parameter indices 0 to 15, with MaxDelay following at 16 (0x10);
    /// the order has to stay as the native plugin defines it.
    /// </summary>
    public enum DelayParameter
    {
        Channel0 = 0x00,
        Channel1 = 0x01,
        Channel2 = 0x02,
        Channel3 = 0x03,
        Channel4 = 0x04,
        Channel5 = 0x05,
        Channel6 = 0x06,
        Channel7 = 0x07,
        Channel8 = 0x08,
        Channel9 = 0x09,
        Channel10 = 0x0A,
        Channel11 = 0x0B,
        Channel12 = 0x0C,
        Channel13 = 0x0D,
        Channel14 = 0x0E,
        Channel15 = 0x0F,
        MaxDelay = 0x10,
    }

    public enum ChannelMixOutput
    {
        Default = 0,
        AllMono = 1,
        AllStereo = 2,
        AllQuad = 3,
        All5Point1 = 4,
        All7Point1 = 5,
        AllLfe = 6,
        All7Point1Point4 = 7
    }

    /// <summary>
    /// The values are indices into the native options, not decibel numbers.
    /// </summary>
    public enum CrossoverSlope
    {
        Slope12Db = 0,
        Slope24Db = 1,
        Slope48Db = 2
    }

    public enum PanMode
    {
        Mono = 0,
        Stereo = 1,
        Surround = 2
    }

    /// <summary>
    /// Values are passed as integers to the native filter, so the order from Disabled through
    /// AllPass at 12 is fixed.
    /// </summary>
    public enum MultibandFilterType
    {
        Disabled = 0,
        Lowpass12Db = 1,
        Lowpass24Db = 2,
        Lowpass48Db = 3,
        Highpass12Db = 4,
        Highpass24Db = 5,
        Highpass48Db = 6,
        LowShelf = 7,
        HighShelf = 8,
        Peaking = 9,
        Bandpass = 10,
        Notch = 11,
        AllPass = 12
    }

    public enum ExtentMode
    {
        Auto = 0,
        User = 1,
        Off = 2
    }

    public enum CompressorParameter
    {
        Threshold = 0,
        Ratio = 1,
        Attack = 2,
        Release = 3,
        GainMakeup = 4,
        UseSidechain = 5,
        Linked = 6
    }

    public enum FaderParameter
    {
        Gain = 0
    }
}

namespace App.NativeLayouts
{
    /// <summary>
    /// Whether a process call does the work or only asks if it would.
    /// </summary>
    public enum ProcessOperation
    {
        Perform = 0,
        Query = 1
    }

    /// <summary>
    /// How a 3D panner lowers the gain with distance.
    /// </summary>
    public enum RolloffType
    {
        LinearSquared = 0,
        Linear = 1,
        Inverse = 2,
        InverseTapered = 3,
        Custom = 4
    }

    /// <summary>
    /// The buffers handed to a process call: per buffer its channel count, channel mask and
    /// speaker mode, and a pointer to its samples.
    /// </summary>
    public struct BufferArray
    {
        public int BufferCount;
        public System.IntPtr ChannelCounts;
        public System.IntPtr ChannelMasks;
        public System.IntPtr Buffers;
        public int SpeakerMode;
    }
}
