// Stand-in for the audio engine's mixer bus handle ("bus:/Music", "bus:/Effects", "bus:/Music/Atmosphere"):
// volume, pause, and stopping every event routed through the bus or a bus below it.
using App.NativeLayouts;
using AudioInterop;

namespace c
{
  public struct AudioBusHandle
  {
    private BusState state;

    internal AudioBusHandle(BusState state)
    {
      this.state = state;
    }

    /// <summary>The bus's own volume; an invalid handle gives 0 and false.</summary>
    public bool GetVolume(out float volume)
    {
      volume = state == null ? 0f : state.Volume;
      return state != null;
    }

    public bool SetVolume(float volume)
    {
      if (state == null)
      {
        return false;
      }
      state.Volume = volume;
      return true;
    }

    /// <summary>Pauses (true) or resumes (false) everything routed through the bus.</summary>
    public bool A(bool paused)
    {
      if (state == null)
      {
        return false;
      }
      state.Paused = paused;
      return true;
    }

    public bool StopAllEvents(VolumeLevel mode)
    {
      if (state == null)
      {
        return false;
      }
      foreach (EventInstanceState instance in state.Engine.Instances)
      {
        if (state.Contains(instance.Description.Bus))
        {
          new SoundCue(instance).Stop(mode);
        }
      }
      return true;
    }
  }
}
