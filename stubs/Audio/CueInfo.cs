// Stand-in for the audio engine's event description: one event a bank declares, with its path and length;
// it creates the instances that play it.
using AudioInterop;

namespace c
{
  public struct CueInfo
  {
    private EventDescriptionState state;

    internal CueInfo(EventDescriptionState state)
    {
      this.state = state;
    }

    /// <summary>The event's path, such as "event:/sfx/sfx_UI_confirm".</summary>
    public bool A(out string path)
    {
      path = state?.Path;
      return state != null;
    }

    /// <summary>Length in milliseconds; 0 for an event that plays until stopped.</summary>
    public bool GetLength(out int lengthInMilliseconds)
    {
      lengthInMilliseconds = state == null ? 0 : state.LengthMs;
      return state != null;
    }

    /// <summary>Creates a new, stopped instance of the event; an invalid description gives an invalid cue.</summary>
    public bool CreateInstance(out SoundCue cue)
    {
      if (state == null)
      {
        cue = default(SoundCue);
        return false;
      }
      EventInstanceState instance = new EventInstanceState(state);
      state.Engine.Instances.Add(instance);
      cue = new SoundCue(instance);
      return true;
    }

    /// <summary>How many instances of this event exist (created and not yet released and stopped).</summary>
    public bool GetInstanceCount(out int count)
    {
      count = 0;
      if (state == null)
      {
        return false;
      }
      foreach (EventInstanceState instance in state.Engine.Instances)
      {
        if (instance.Description == state)
        {
          count++;
        }
      }
      return true;
    }
  }
}
