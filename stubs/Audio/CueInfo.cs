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
    public void A(out string path)
    {
      path = state.Path;
    }

    /// <summary>Length in milliseconds; 0 for an event that plays until stopped.</summary>
    public void GetLength(out int lengthInMilliseconds)
    {
      lengthInMilliseconds = state.LengthMs;
    }

    /// <summary>Creates a new, stopped instance of the event.</summary>
    public void CreateInstance(out SoundCue cue)
    {
      EventInstanceState instance = new EventInstanceState(state);
      state.Engine.Instances.Add(instance);
      cue = new SoundCue(instance);
    }

    /// <summary>How many instances of this event exist (created and not yet released and stopped).</summary>
    public void GetInstanceCount(out int count)
    {
      count = 0;
      foreach (EventInstanceState instance in state.Engine.Instances)
      {
        if (instance.Description == state)
        {
          count++;
        }
      }
    }
  }
}
