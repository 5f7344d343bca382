/*
 * Forwards four generic Create overloads to the Timeline2, Timeline and TrackedValueStore
 * factories, and defines Sender, a small value handle into a static registry of up to 128
 * ISerializer instances. Register stores a serializer at the next index and returns that index. A
 * Sender keeps that index plus one in slot, with 0 meaning dead, and an IndexId naming its entry
 * inside that serializer. Every instance member of Sender forwards to Handlers[slot - 1] with its
 * id, so a Sender is usable only after its serializer has been registered.
 */
namespace Callbacks {
  public static class LqFactory {
    public static Profiles.Sender Create<T>(Priority q, ValueFactory<T> r, ItemHandler<T> s) => Profiles.Timeline2<T>.CreateTimeline(q, r, s);
    public static Profiles.Sender Create<T>(Priority q, ValueFactory<T> r, ItemHandler<T> s, Statistics.StatisticsMerge<T> t, AreaCallback<T> u, PairComparer<T> v = null, Statistics.StatisticsMerge<T> w = null, AreaCallback<T> x = null) => Profiles.Timeline<T>.Create(q, r, s, t, u, v, w, x);
    public static Profiles.TrackedValue<T> Create<T>(Priority q, T r) => Profiles.TrackedValueStore<T>.Create(q, r);
    public static Profiles.TrackedValue<T> Create<T>(Priority q) => Profiles.TrackedValueStore<T>.Create(q);
  }
}
namespace Profiles {
  [System.Diagnostics.DebuggerTypeProxy(typeof(Sender.HandleDebugView))]
  public struct Sender : Statistics.IStatisticsReportSource {
    public static Callbacks.ISerializer[] Handlers;
    public static int HandlerCount;
    private Callbacks.IndexId id;
    private class HandleDebugView {
      public object Boxed;
      public System.Type TargetType;
      public System.Type BoxedType;
      public bool Valid;
      public int Index;
      public int IdValue;
      public bool Found;
      public HandleDebugView(Sender q) {
        if (!q.IsAlive) {
          Index = 0;
          IdValue = 0;
          Valid = false;
          BoxedType = null;
          TargetType = null;
          Boxed = null;
        } else {
          TargetType = q.Serializer.GetType();
          Boxed = q.Fetch(q.Weight, out Found);
          BoxedType = Boxed.GetType();
          Valid = true;
          Index = q.slot;
          IdValue = (int)q.id;
        }
      }
    }
    private int slot;
    public static Sender Invalid;
    static Sender() {
      Handlers = new Callbacks.ISerializer[128];
      Invalid = new Sender(-1, new Callbacks.IndexId(0));
      System.Console.WriteLine(new Profiles.Timeline2<int[,]>().ToString());
    }

    public static void DisposeAll() {
      Callbacks.ISerializer[] array = Handlers;
      for (int index = 0; index < array.Length; ++index) {
        Callbacks.ISerializer q = array[index];
        // Stops at the first empty entry, which matches Register filling slots contiguously from
        // 0.
        if (q == null)
          break;
        q.Release();
      }
    }

    /// <summary>
    /// Indices are handed out contiguously from 0; the 129th call throws IndexOutOfRangeException
    /// from the 128-slot array.
    /// </summary>
    public static int Register(Callbacks.ISerializer q) {
      Handlers[HandlerCount] = q;
      int num = HandlerCount;
      HandlerCount = num + 1;
      return num;
    }

    public Sender(int q, Callbacks.IndexId r) {
      this = new Sender();
      // Stored as index plus one so a default Sender (slot 0) is dead; Invalid passes -1 and so
      // also gets slot 0.
      slot = q + 1;
      id = r;
    }
    private Callbacks.ISerializer Serializer => Handlers[slot - 1];

    public void Read(System.IO.BinaryReader q, double r, bool s) {
      Serializer.Read(id, q, r, s);
    }

    public void Write(Scripting.Context q, double r) {
      Serializer.Update(id, q, r);
    }

    public void Write(Scripting.Context q, System.IO.BinaryWriter r) {
      Serializer.Write(id, q, r);
    }

    public void Write(Scripting.Context q, System.IO.BinaryWriter r, double s) {
      Serializer.WriteScaled(id, q, r, s);
    }

    public void Dump(int q, System.Text.StringBuilder r) {
      Serializer.Append(id, q, r);
    }

    public void Dump(int q = 3) {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      Dump(q, stringBuilder);
      Protocols.Log.Write(stringBuilder.ToString(), Protocols.Log.LogLevel.Info);
    }

    public bool Contains(Scripting.Context q, double r) => Serializer.TryUpdate(id, q, r);

    public void Remove(Scripting.Context q) {
      // Only live handles are reset, and only when there is no context, the context is not marked
      // removed, or it is being replayed.
      if (IsAlive && (q == null || !q.Removed || q.IsReplayed)) {
        Serializer.Initialize(id);
      }
    }

    public void Clear() {
      Serializer.Shutdown(id);
    }
    public byte Flags {
      get { return Serializer.ReadByte(id); }
      set { Serializer.SetFlags(id, value); }
    }
    public double Weight => Serializer.ReadDouble(id);

    public void Bind(Statistics.SyncRecord q) {
      Serializer.Bind(id, q);
    }

    public void Unbind(Statistics.SyncRecord q) {
      Serializer.Unbind(id, q);
    }
    public Callbacks.Priority Kind => Serializer.GetPriorityOf(id);

    public void Reset() {
      Serializer.Reset(id);
    }
    public bool IsLocked => Serializer.IsDirty(id);
    public bool IsAlive => slot > 0;
    public bool IsNone() => !IsAlive;

    public object Fetch(double q, out bool r) => Serializer.Evaluate(id, q, out r);

    /// <summary>
    /// True when either the id or the serializer slot differs; equal handles must match in both.
    /// </summary>
    public bool Differs(Sender q) => id.Value != q.id.Value || slot != q.slot;
    public Sender ToHandle() => this;

    public bool TryRelease() {
      if (!IsAlive) {
        return false;
      }
      Callbacks.ISerializer sf0 = Serializer;
      // Refuses to release while Resolve finds anything for either flag value.
      if (sf0.Resolve(id, false) != null || sf0.Resolve(id, true) != null) {
        return false;
      }
      sf0.Flush(id);
      // Marks only this copy dead, since Sender is a struct; other copies keep the old slot.
      slot = 0;
      return true;
    }
  }
}
