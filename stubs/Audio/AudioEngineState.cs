// Stand-in for the audio engine's internal state behind the event layer: the loaded events, the mixer buses,
// the global parameters and the live event instances. No device is opened and no sound is made; time passes
// for instances only when the system is updated.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Core;
using c;

namespace AudioInterop
{
  internal sealed class AudioEngineState
  {
    internal int MaxChannels;
    internal AudioFlags Flags;
    internal CursorFlags CoreFlags;
    internal bool Initialized;
    internal readonly Dictionary<string, EventDescriptionState> Events = new Dictionary<string, EventDescriptionState>(StringComparer.OrdinalIgnoreCase);
    internal readonly Dictionary<string, BusState> Buses = new Dictionary<string, BusState>(StringComparer.OrdinalIgnoreCase);
    internal readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    internal readonly List<EventInstanceState> Instances = new List<EventInstanceState>();
    private readonly Stopwatch clock = new Stopwatch();
    private double lastUpdateMs;

    internal AudioEngineState()
    {
      // The master bus always exists; every other bus comes from a bank.
      Buses["bus:/"] = new BusState(this, "bus:/", null);
      clock.Start();
    }

    /// <summary>
    /// Reads a bank in the stand-in's plain format (UTF-8 text, one entry a line, '#' starts a comment):
    /// "bus:/Path" declares a bus, its parents first; "event:/path[TAB length in ms[TAB bus path]]" declares an
    /// event, routed to the master bus when no bus is named. Length 0 (or none) plays until stopped.
    /// </summary>
    internal BankState LoadBank(byte[] data)
    {
      BankState bank = new BankState();
      string text = new UTF8Encoding(false).GetString(data);
      using (StringReader reader = new StringReader(text))
      {
        string line;
        int lineNumber = 0;
        while ((line = reader.ReadLine()) != null)
        {
          lineNumber++;
          line = line.Trim();
          if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
          {
            continue;
          }
          string[] fields = line.Split('\t');
          string path = fields[0].Trim();
          if (path.StartsWith("bus:/", StringComparison.OrdinalIgnoreCase))
          {
            GetOrAddBus(path);
          }
          else if (path.StartsWith("event:/", StringComparison.OrdinalIgnoreCase))
          {
            int length = 0;
            if (fields.Length > 1 && !int.TryParse(fields[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out length))
            {
              throw new InvalidDataException("Bank line " + lineNumber + ": bad length '" + fields[1] + "'");
            }
            string busPath = fields.Length > 2 ? fields[2].Trim() : "bus:/";
            EventDescriptionState description = new EventDescriptionState(this, path, Math.Max(0, length), GetOrAddBus(busPath));
            Events[path] = description;
            bank.Events.Add(description);
          }
          else
          {
            throw new InvalidDataException("Bank line " + lineNumber + ": unknown entry '" + path + "'");
          }
        }
      }
      return bank;
    }

    private BusState GetOrAddBus(string path)
    {
      string normalized = path.TrimEnd('/');
      if (normalized == "bus:")
      {
        return Buses["bus:/"];
      }
      BusState bus;
      if (!Buses.TryGetValue(normalized, out bus))
      {
        int slash = normalized.LastIndexOf('/');
        BusState parent = GetOrAddBus(normalized.Substring(0, slash + 1));
        bus = new BusState(this, normalized, parent);
        Buses[normalized] = bus;
      }
      return bus;
    }

    /// <summary>
    /// Advances every playing instance by the time passed since the last update, finishes instances that
    /// reached their length or were fading out, and drops released instances that have stopped.
    /// </summary>
    internal void Update()
    {
      double now = clock.Elapsed.TotalMilliseconds;
      double elapsed = now - lastUpdateMs;
      lastUpdateMs = now;
      foreach (EventInstanceState instance in Instances)
      {
        instance.Advance(elapsed);
      }
      Instances.RemoveAll(instance => instance.Released && instance.State == PlaybackState.Stopped);
    }
  }

  internal sealed class BankState
  {
    internal readonly List<EventDescriptionState> Events = new List<EventDescriptionState>();
    internal bool SampleDataLoaded;
  }

  internal sealed class BusState
  {
    internal readonly AudioEngineState Engine;
    internal readonly string Path;
    internal readonly BusState Parent;
    internal float Volume = 1f;
    internal bool Paused;

    internal BusState(AudioEngineState engine, string path, BusState parent)
    {
      Engine = engine;
      Path = path;
      Parent = parent;
    }

    /// <summary>True when this bus or one above it is paused.</summary>
    internal bool IsPausedInChain()
    {
      return Paused || (Parent != null && Parent.IsPausedInChain());
    }

    internal bool Contains(BusState bus)
    {
      for (BusState current = bus; current != null; current = current.Parent)
      {
        if (current == this)
        {
          return true;
        }
      }
      return false;
    }
  }

  internal sealed class EventDescriptionState
  {
    internal readonly AudioEngineState Engine;
    internal readonly string Path;
    internal readonly int LengthMs;
    internal readonly BusState Bus;

    internal EventDescriptionState(AudioEngineState engine, string path, int lengthMs, BusState bus)
    {
      Engine = engine;
      Path = path;
      LengthMs = lengthMs;
      Bus = bus;
    }
  }

  internal sealed class EventInstanceState
  {
    internal readonly EventDescriptionState Description;
    internal PlaybackState State = PlaybackState.Stopped;
    internal double PositionMs;
    internal bool Paused;
    internal bool Muted;
    internal bool Released;
    internal bool Finished;
    internal float Pitch = 1f;
    internal Transform3 Attributes;
    internal readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();

    internal EventInstanceState(EventDescriptionState description)
    {
      Description = description;
    }

    internal void Advance(double elapsedMs)
    {
      if (State == PlaybackState.Stopping)
      {
        State = PlaybackState.Stopped;
        return;
      }
      if (State != PlaybackState.Playing || Paused || Description.Bus.IsPausedInChain())
      {
        return;
      }
      PositionMs += elapsedMs * Pitch;
      if (Description.LengthMs > 0 && PositionMs >= Description.LengthMs)
      {
        PositionMs = Description.LengthMs;
        State = PlaybackState.Stopped;
        Finished = true;
      }
    }
  }
}
