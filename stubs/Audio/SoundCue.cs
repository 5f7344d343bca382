// Stand-in for the audio engine's event instance: one playing (or stopped) copy of an event, with its
// playback state, timeline position, pitch, pause and mute, parameters and 3D attributes.
using App.NativeLayouts;
using AudioInterop;
using Core;

namespace c
{
  public struct SoundCue
  {
    private EventInstanceState state;

    internal SoundCue(EventInstanceState state)
    {
      this.state = state;
    }

    /// <summary>Starts the instance from the beginning (again, when it was already playing).</summary>
    public bool Start()
    {
      if (state == null)
      {
        return false;
      }
      state.State = PlaybackState.Playing;
      state.PositionMs = 0;
      state.Finished = false;
      return true;
    }

    /// <summary>Stops at once, or fades out and stops on the next system update.</summary>
    public bool Stop(VolumeLevel mode)
    {
      if (state == null)
      {
        return false;
      }
      if (state.State == PlaybackState.Stopped)
      {
        return true;
      }
      state.State = mode == VolumeLevel.Immediate ? PlaybackState.Stopped : PlaybackState.Stopping;
      return true;
    }

    /// <summary>Marks the instance to be destroyed once it has stopped.</summary>
    public bool Release()
    {
      if (state == null)
      {
        return false;
      }
      state.Released = true;
      return true;
    }

    /// <summary>An invalid handle reports Stopped and false.</summary>
    public bool GetPlaybackState(out PlaybackState playbackState)
    {
      playbackState = state == null ? PlaybackState.Stopped : state.State;
      return state != null;
    }

    /// <summary>True once the instance has played to its end by itself.</summary>
    public bool GetFinished(out bool finished)
    {
      finished = state != null && state.Finished;
      return state != null;
    }

    /// <summary>Pauses (false) or resumes (true) the instance where it stands.</summary>
    public bool SetActive(bool active)
    {
      if (state == null)
      {
        return false;
      }
      state.Paused = !active;
      return true;
    }

    public bool SetMuted(bool muted)
    {
      if (state == null)
      {
        return false;
      }
      state.Muted = muted;
      return true;
    }

    /// <summary>Playback speed factor (pitch); 1 is normal.</summary>
    public bool SetSpeed(float speed)
    {
      if (state == null)
      {
        return false;
      }
      state.Pitch = speed;
      return true;
    }

    /// <summary>Moves the timeline position, in milliseconds, within the event's length.</summary>
    public bool SetPosition(int positionInMilliseconds)
    {
      if (state == null)
      {
        return false;
      }
      int length = state.Description.LengthMs;
      state.PositionMs = length > 0 && positionInMilliseconds > length ? length : (positionInMilliseconds < 0 ? 0 : positionInMilliseconds);
      return true;
    }

    /// <summary>An invalid handle gives an invalid description and false.</summary>
    public bool GetDescription(out CueInfo description)
    {
      description = state == null ? default(CueInfo) : new CueInfo(state.Description);
      return state != null;
    }

    public bool SetParameter(string name, float value, bool ignoreSeekSpeed)
    {
      if (state == null)
      {
        return false;
      }
      state.Parameters[name] = value;
      return true;
    }

    /// <summary>Sets the instance's 3D attributes (position and orientation).</summary>
    public bool SetTransform(Transform3 attributes)
    {
      if (state == null)
      {
        return false;
      }
      state.Attributes = attributes;
      return true;
    }
  }

  public enum PlaybackState
  {
    Playing,
    Stopped,
    Stopping
  }
}
