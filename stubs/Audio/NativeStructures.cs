// Stand-in for the audio engine's low-level structures that App/Native's imports pass by reference
// (a DSP's metering, reverb properties, parameter description and type, the system handle). Game code never
// calls those imports; these keep the engine's field layout.
using System;
using System.Runtime.InteropServices;

namespace App.Native
{
  [StructLayout(LayoutKind.Sequential)]
  public struct SystemHandle
  {
    public IntPtr iv;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct MeteringInfo
  {
    public int SampleCount;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public float[] PeakLevel;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public float[] RmsLevel;
    public short ChannelCount;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct ReverbProperties
  {
    public float DecayTime;
    public float EarlyDelay;
    public float LateDelay;
    public float HfReference;
    public float HfDecayRatio;
    public float Diffusion;
    public float Density;
    public float LowShelfFrequency;
    public float LowShelfGain;
    public float HighCut;
    public float EarlyLateMix;
    public float WetLevel;
  }

  /// <summary>A DSP parameter's type, name, label and description; the type-specific part stays raw.</summary>
  [StructLayout(LayoutKind.Sequential)]
  public unsafe struct ParameterDescription
  {
    public int Type;
    public fixed byte Name[16];
    public fixed byte Label[16];
    public IntPtr Description;
    public fixed byte TypeSpecific[64];
  }

  public enum DspType
  {
    Unknown,
    Mixer,
    Oscillator,
    Lowpass,
    ItLowpass,
    Highpass,
    Echo,
    Fader,
    Flange,
    Distortion,
    Normalize,
    Limiter,
    ParamEq,
    PitchShift,
    Chorus,
    VstPlugin,
    WinampPlugin,
    ItEcho,
    Compressor,
    SfxReverb,
    LowpassSimple,
    Delay,
    Tremolo,
    LadspaPlugin,
    Send,
    Return,
    HighpassSimple,
    Pan,
    ThreeEq,
    Fft,
    LoudnessMeter,
    EnvelopeFollower,
    ConvolutionReverb,
    ChannelMix,
    Transceiver,
    ObjectPan,
    MultibandEq
  }
}
