// Stand-in for the audio engine's event-layer system object: created and initialised by Contracts.AudioManager,
// it loads banks from memory, hands out buses by path, keeps global parameters and advances event instances on
// update. No device is opened. Its members carry the names src/ calls them by.
using System;
using Core;
using c;

namespace AudioInterop
{
  public struct AudioSystem
  {
    private AudioEngineState state;

    /// <summary>Creates a new system.</summary>
    public static void A(out AudioSystem system)
    {
      system = new AudioSystem { state = new AudioEngineState() };
    }

    /// <summary>Initialises the system with its channel count and flags.</summary>
    public bool A(int maxChannels, AudioFlags flags, CursorFlags coreFlags, IntPtr extraDriverData)
    {
      if (state == null)
      {
        return false;
      }
      state.MaxChannels = maxChannels;
      state.Flags = flags;
      state.CoreFlags = coreFlags;
      state.Initialized = true;
      return true;
    }

    /// <summary>
    /// Loads a bank from its bytes (the stand-in's plain format, see AudioEngineState.LoadBank). Fails, leaving
    /// an invalid bank, when the system is not initialised.
    /// </summary>
    public bool A(byte[] data, BankLoadFlags flags, out SoundBank bank)
    {
      bank = default(SoundBank);
      if (state == null || !state.Initialized)
      {
        return false;
      }
      bank = new SoundBank(state.LoadBank(data));
      return true;
    }

    /// <summary>Looks a bus up by its path ("bus:/Music"); an unknown path gives an invalid handle.</summary>
    public bool A(string path, out AudioBusHandle bus)
    {
      BusState found = null;
      if (state != null)
      {
        state.Buses.TryGetValue(path == "bus:/" ? path : path.TrimEnd('/'), out found);
      }
      bus = new AudioBusHandle(found);
      return found != null;
    }

    /// <summary>Sets a global parameter by name.</summary>
    public bool A(string name, float value, bool ignoreSeekSpeed)
    {
      if (state == null)
      {
        return false;
      }
      state.Parameters[name] = value;
      return true;
    }

    /// <summary>Updates the system: instances advance by the time passed since the last update.</summary>
    public bool a()
    {
      if (state == null)
      {
        return false;
      }
      state.Update();
      return true;
    }
  }

  /// <summary>Event-layer initialisation flags.</summary>
  [Flags]
  public enum AudioFlags : uint
  {
    Ob = 0,
    OC = 1
  }

  /// <summary>Bank loading flags.</summary>
  [Flags]
  public enum BankLoadFlags : uint
  {
    Of = 0
  }
}
