// Stand-in for the audio engine's bank handle: the events one loaded bank declares.
using c;

namespace AudioInterop
{
  public struct SoundBank
  {
    private BankState state;

    internal SoundBank(BankState state)
    {
      this.state = state;
    }

    /// <summary>Loads the bank's sample data.</summary>
    public bool a()
    {
      if (state == null)
      {
        return false;
      }
      state.SampleDataLoaded = true;
      return true;
    }

    /// <summary>Lists the events the bank declares, in bank order; an invalid bank gives null.</summary>
    public bool A(out CueInfo[] events)
    {
      if (state == null)
      {
        events = null;
        return false;
      }
      events = new CueInfo[state.Events.Count];
      for (int i = 0; i < events.Length; i++)
      {
        events[i] = new CueInfo(state.Events[i]);
      }
      return true;
    }
  }
}
