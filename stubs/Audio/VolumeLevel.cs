// Stand-in for the audio engine's stop mode: how an event instance or a bus's events stop.
namespace App.NativeLayouts
{
  public enum VolumeLevel
  {
    FadeOut,
    Immediate
  }
}
