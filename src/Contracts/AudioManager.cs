/*
 * Sets up a native audio system when constructed, loads sound banks from title content, and offers
 * bus volume, stop, pause and resume calls plus global parameters. The constructor picks one of
 * two flag sets for the audio system. Every later call goes through that same audioSystem
 * instance, and each bus operation first looks up a handle by path through GetBus. UpdateListener
 * reads the current camera on each call and copies its vectors into a listener transform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using App.Native;
using App.NativeLayouts;
using AudioInterop;
using c;
using Core;
using Protocols;
using Statistics;

namespace Contracts
{
  public sealed class AudioManager
  {
    /// <summary>
    /// The member names double as path segments: GetBus builds "bus:/Music" and "bus:/Effects" from
    /// ToString, so renaming a member changes the path it looks up.
    /// </summary>
    public enum BusEnum
    {
      Music,
      Effects,
      Atmosphere
    }

    private HashSet<object> trackedObjects = new HashSet<object>();
    private AudioSystem audioSystem;
    private SoundBank soundBank;
    private AudioLock audioLock;
    private Timer timer;

    public AudioManager()
    {
      AudioFlags flags;
      AudioSystem.A(out audioSystem);

      // The profiling flag set is used only when three things hold: a debugger is attached or
      // vsync is on, the runtime is not Mono, and exactly one process with this process's name is
      // running. Any other case falls through to the normal flags below.
      if (Debugger.IsAttached || GameContext.GetCurrent().GetUseVsync())
      {
        if (Type.GetType("Mono.Runtime") == null)
        {
          Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
          if (processes.Count() == 1)
          {
            flags = AudioFlags.OC;
            // The early return keeps the second A call below from running on the same audio
            // system.
            audioSystem.A(32, flags, CursorFlags.ProfileEnable | CursorFlags.ChannelLowpass | CursorFlags.ChannelDistanceFilter, IntPtr.Zero);
            return;
          }
        }
      }
      flags = AudioFlags.Ob;

      audioSystem.A(32, flags, CursorFlags.Normal, IntPtr.Zero);
    }

    /// <summary>
    /// Ignores all five arguments and reports ResultCode.Ok.
    /// </summary>
    private static ResultCode AudioCallback(
      WindowFlags type,
      NativeString message,
      int length,
      NativeString source,
      NativeString detail)
    {
      return ResultCode.Ok;
    }

    public void LoadBank(string path, Action<Tile> onCue)
    {
      using (Stream stream = TitleContainer.OpenStream(path))
      {
        // The buffer is sized from the stream length, so the whole bank is passed to A as one
        // array.
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);
        SoundBank bank;
        this.audioSystem.A(data, BankLoadFlags.Of, out bank);
        bank.a();
        if (onCue != null)
        {
          CueInfo[] cues;
          bank.A(out cues);
          if (cues != null)
          {
            foreach (CueInfo cue in cues)
            {
              string name;
              cue.A(out name);
              // Keeps only the text after the last slash, so "event:/Music/Rain" becomes "Rain". A
              // name with no slash stays whole, because LastIndexOf returns -1 and the start index
              // becomes 0.
              name = name.Substring(name.LastIndexOf("/") + 1);
              onCue(new Tile(name, cue));
            }
          }
        }
      }
    }

    public AudioBusHandle GetBus(BusEnum bus)
    {
      AudioBusHandle handle;
      if (bus != BusEnum.Atmosphere)
      {
        this.audioSystem.A("bus:/" + bus.ToString(), out handle);
      }
      else
      {
        // Atmosphere sits under Music, so it gets its own path instead of "bus:/Atmosphere".
        this.audioSystem.A("bus:/Music/Atmosphere", out handle);
      }
      return handle;
    }

    public void SetBusVolume(BusEnum bus, float volume)
    {
      this.GetBus(bus).SetVolume(volume);
    }

    public void SetParameter(string name, float value, bool ignoreSeekSpeed = true)
    {
      audioSystem.A(name, value, ignoreSeekSpeed);
    }

    /// <summary>
    /// For Effects and then Music, calls A(false) on the bus and stops all of its events. The stop
    /// is instant when immediate is true and fades out otherwise. The Atmosphere bus is not
    /// addressed by path here.
    /// </summary>
    public void SetMuted(bool immediate = false)
    {
      AudioBusHandle handle = this.GetBus(BusEnum.Effects);
      handle.A(false);
      handle = this.GetBus(BusEnum.Effects);
      handle.StopAllEvents(immediate ? VolumeLevel.Immediate : VolumeLevel.FadeOut);
      handle = this.GetBus(BusEnum.Music);
      handle.A(false);
      handle = this.GetBus(BusEnum.Music);
      handle.StopAllEvents(immediate ? VolumeLevel.Immediate : VolumeLevel.FadeOut);
    }

    /// <summary>
    /// Pause and resume differ only in the argument they pass to A on the Effects bus.
    /// </summary>
    public void PauseEffects()
    {
      GetBus(BusEnum.Effects).A(true);
    }

    public void ResumeEffects()
    {
      GetBus(BusEnum.Effects).A(false);
    }

    /// <summary>
    /// Fetches the camera from the current context three times. Position goes to Position, look
    /// direction to Pivot and the computed up vector to Scale, while Rotation is left at zero. The
    /// transform is a local built fresh on each call.
    /// </summary>
    public void UpdateListener()
    {
      GameContext context = GameContext.GetCurrent();
      audioSystem.a();
      Transform3 listener = default(Transform3);
      Vector3 position = context.GetViewManager().Camera.GetPosition();
      Vector3 pivot = context.GetViewManager().Camera.GetLookDirection();
      Vector3 scale = context.GetViewManager().Camera.ComputeUpVector();
      // The camera vectors are copied one component at a time because Transform3 holds
      // Vector3Float fields rather than XNA Vector3.
      listener.Position = new Vector3Float
      {
        X = position.X,
        Y = position.Y,
        Z = position.Z
      };
      listener.Pivot = new Vector3Float
      {
        X = pivot.X,
        Y = pivot.Y,
        Z = pivot.Z
      };
      listener.Scale = new Vector3Float
      {
        X = scale.X,
        Y = scale.Y,
        Z = scale.Z
      };
      listener.Rotation = default(Vector3Float);
    }
  }
}
