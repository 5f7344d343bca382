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
    public void Start()
    {
      state.State = PlaybackState.Playing;
      state.PositionMs = 0;
      state.Finished = false;
    }

    /// <summary>Stops at once, or fades out and stops on the next system update.</summary>
    public void Stop(VolumeLevel mode)
    {
      if (state.State == PlaybackState.Stopped)
      {
        return;
      }
      state.State = mode == VolumeLevel.Immediate ? PlaybackState.Stopped : PlaybackState.Stopping;
    }

    /// <summary>Marks the instance to be destroyed once it has stopped.</summary>
    public void Release()
    {
      state.Released = true;
    }

    public void GetPlaybackState(out PlaybackState playbackState)
    {
      playbackState = state == null ? PlaybackState.Stopped : state.State;
    }

    /// <summary>True once the instance has played to its end by itself.</summary>
    public void GetFinished(out bool finished)
    {
      finished = state.Finished;
    }

    /// <summary>Pauses (false) or resumes (true) the instance where it stands.</summary>
    public void SetActive(bool active)
    {
      state.Paused = !active;
    }

    public void SetMuted(bool muted)
    {
      state.Muted = muted;
    }

    /// <summary>Playback speed factor (pitch); 1 is normal.</summary>
    public void SetSpeed(float speed)
    {
      state.Pitch = speed;
    }

    /// <summary>Moves the timeline position, in milliseconds, within the event's length.</summary>
    public void SetPosition(int positionInMilliseconds)
    {
      int length = state.Description.LengthMs;
      state.PositionMs = length > 0 && positionInMilliseconds > length ? length : (positionInMilliseconds < 0 ? 0 : positionInMilliseconds);
    }

    public void GetDescription(out CueInfo description)
    {
      description = new CueInfo(state.Description);
    }

    public void SetParameter(string name, float value, bool ignoreSeekSpeed)
    {
      state.Parameters[name] = value;
    }

    /// <summary>Sets the instance's 3D attributes (position and orientation).</summary>
    public void SetTransform(Transform3 attributes)
    {
      state.Attributes = attributes;
    }
  }

  public enum PlaybackState
  {
    Playing,
    Stopped,
    Stopping
  }
}
