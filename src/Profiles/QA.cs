/*
 * Keeps per-handle timed values of a generic type. TrackedValue<T0> is a small struct holding an
 * IndexId, and it forwards every call to one static TrackedValueStore<T0>, which finds the
 * handle's SampleRing in a static SampleBuffer. Each ring holds a current Value, a saved copy for
 * Revert, up to three timestamped samples ordered newest first, and rising and falling SyncRecord
 * handlers that are notified when the value changes or is committed. Samples enter through Read,
 * Push or WriteSmoothed, and Refresh turns them back into a Value by interpolating or
 * extrapolating. Handles come from TrackedValueStore.Create, which allocates and initializes the
 * ring the handle refers to.
 */
using Callbacks;
using System;
using System.Text;

namespace Profiles
{
    using Scripting; using Statistics;

    /// <summary>
    /// A default instance has IsAssigned false; only the IndexId constructor sets it, so the
    /// guarded members treat such a handle as empty.
    /// </summary>
    public struct TrackedValue<T0> : IStatisticsReportSource
    {
        /// <summary>
        /// One store instance per T0 is shared by every handle of that type, and the store keeps
        /// its ring data in static fields as well.
        /// </summary>
        static TrackedValueStore<T0> store = new TrackedValueStore<T0>();

        IndexId id;
        public bool IsAssigned;

        public static implicit operator Sender(TrackedValue<T0> value)
        {
            // An unassigned handle converts to Sender.Invalid rather than to a sender carrying a
            // meaningless id.
            return value.IsAssigned ? new Sender(TrackedValueStore<T0>.TypeId, value.id) : Sender.Invalid;
        }

        public Sender ToHandle() { return this; }

        /// <summary>
        /// This conversion reads the ring's Value with no IsAssigned or Removed check.
        /// </summary>
        public static implicit operator T0(TrackedValue<T0> value)
        {
            return store.Get(value.id);
        }

        public void Set(T0 value, Context context)
        {
            // Writes are skipped for unassigned handles or when context.Removed is set.
            if (!IsAssigned || context.Removed) return;
            // Goes through the store's Bind overload for T0, which stores the value, marks
            // HasValue and notifies both handlers.
            store.Bind(id, value);
        }

        /// <summary>
        /// Returns fallback when the handle is unassigned or removed, when the ring has no value,
        /// or when the stored value is not an A; the as cast never throws.
        /// </summary>
        public A GetOrDefault<A>(A fallback, Context context) where A : class
        {
            if (!IsAssigned || context.Removed) return fallback;
            return store.Unbind<A>(id, fallback);
        }

        /// <summary>
        /// Works like GetOrDefault but for T0 itself, so no type check is made; a present value is
        /// returned even when it equals the default.
        /// </summary>
        public T0 GetOrDefault2(T0 fallback, Context context)
        {
            if (!IsAssigned || context.Removed) return fallback;
            return store.Unbind(id, fallback);
        }

        /// <summary>
        /// Unlike GetOrDefault, this ignores IsAssigned and context.Removed.
        /// </summary>
        public T0 Get(Context context)
        {
            return store.Get(id);
        }

        /// <summary>
        /// All three conditions must hold: a live context, an assigned handle, and a ring marked as
        /// having a value.
        /// </summary>
        public bool IsSet(Context context)
        {
            return !context.Removed && IsAssigned && store.IsSet(id);
        }

        public void Read(System.IO.BinaryReader reader, double time, bool skip)
        {
            store.Read(id, reader, time, skip);
        }

        /// <summary>
        /// Records the current Value as a sample at time without changing Value.
        /// </summary>
        public void Push(Context context, double time)
        {
            store.Update(id, context, time);
        }

        public void Write(Context context, System.IO.BinaryWriter writer)
        {
            store.Write(id, context, writer);
        }

        /// <summary>
        /// Unlike Write, this also stores the written value as a sample at time.
        /// </summary>
        public void WriteSmoothed(Context context, System.IO.BinaryWriter writer, double time)
        {
            store.WriteScaled(id, context, writer, time);
        }

        public void Dump(int count, System.Text.StringBuilder builder)
        {
            store.Append(id, count, builder);
        }

        public bool HasRecentValue(Context context, double time)
        {
            // Goes through Refresh: Value is re-derived from the samples at time when any exist,
            // handlers are notified, and the result comes from the timeline's updater.
            return store.TryUpdate(id, context, time);
        }

        public void ClearFor(Context context)
        {
            // Only notifies the ring's handlers; neither Value nor the samples are reset.
            store.Initialize(id);
        }

        public void Clear()
        {
            // Drops all samples by resetting the count; Value and HasValue stay as they were.
            if (IsAssigned)
                store.Shutdown(id);
        }

        public byte GetFlags() { return store.ReadByte(id); }

        public double GetLatestTime() { return store.ReadDouble(id); }

        /// <summary>
        /// These route to the store's handler overloads of Bind and Unbind, which only store the
        /// handler.
        /// </summary>
        public void SetRisingHandler(SyncRecord handler) { store.Bind(id, handler); }
        public void SetFallingHandler(SyncRecord handler) { store.Unbind(id, handler); }

        public Priority GetCategory() { return store.GetPriorityOf(id); }

        /// <summary>
        /// Notifies the handlers with the committed flag set; no state changes.
        /// </summary>
        public void Commit() { store.Reset(id); }

        /// <summary>
        /// Reports the ring's HasValue flag, not whether any samples exist.
        /// </summary>
        public bool HasValue() { return store.IsDirty(id); }

        public object Interpolate(double time, out bool interpolated) { return store.Evaluate(id, time, out interpolated); }

        public TrackedValue(IndexId index)
        {
            id = index;
            IsAssigned = true;
        }

        /// <summary>
        /// Restores the value and HasValue given at creation; for a ring created without a value,
        /// this clears HasValue.
        /// </summary>
        public void Revert(Context context)
        {
            if (IsAssigned && !context.Removed)
                store.Revert(id);
        }
    }

    /// <summary>
    /// Static-backed storage for all TrackedValue&lt;T0&gt; handles. Every method looks up the ring
    /// for an id with GetSlots, which also yields the index of that ring within the returned
    /// collection.
    /// </summary>
    public class TrackedValueStore<T0> : ISerializer
    {
        /// <summary>
        /// This is the number of samples a ring keeps. SampleSlots has exactly this many fields, so
        /// the two must change together.
        /// </summary>
        private static short SlotCount = 3;
        /// <summary>
        /// Registering during type initialization gives each T0 its own TypeId, which every Sender
        /// built here carries to identify this store.
        /// </summary>
        public static int TypeId = Sender.Register(new TrackedValueStore<T0>());
        static SampleBuffer<SampleRing> buffer = new SampleBuffer<SampleRing>();

        public void Read(IndexId id, System.IO.BinaryReader reader, double time, bool skip)
        {
            int slot;
            // Mutating calls act on the indexed element directly. Copying a SampleRing into a
            // local first, as the read-only methods do, would change only the copy, because
            // SampleRing is a struct.
            buffer.GetSlots(id, out slot)[slot].Read(reader, time, skip);
        }

        public void Update(IndexId id, Context context, double time)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].Push(context, time);
        }

        public void Write(IndexId id, Context context, System.IO.BinaryWriter writer)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            ring.Write(context, writer);
        }

        public void WriteScaled(IndexId id, Context context, System.IO.BinaryWriter writer, double time)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].WriteSmoothed(context, writer, time);
        }

        public void Append(IndexId id, int count, StringBuilder builder)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            ring.Dump(count, builder);
        }

        public bool TryUpdate(IndexId id, Context context, double time)
        {
            int slot;
            return buffer.GetSlots(id, out slot)[slot].Refresh(id, context, time);
        }

        public void Initialize(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            ring.NotifyChanged(id);
        }

        public void Shutdown(IndexId id)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].Clear();
        }

        public byte ReadByte(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            return ring.GetFlags();
        }

        public void SetFlags(IndexId id, byte flags)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].SetFlags(flags);
        }

        public double ReadDouble(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            return ring.GetLatestTime();
        }

        public void Bind(IndexId id, SyncRecord handler)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].SetRisingHandler(handler);
        }

        public void Unbind(IndexId id, SyncRecord handler)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].SetFallingHandler(handler);
        }

        public Priority GetPriorityOf(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            return ring.GetCategory();
        }

        public void Reset(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            ring.NotifyCommitted(id);
        }

        public virtual bool IsDirty(IndexId id)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            return ring.HasValue;
        }

        public object Evaluate(IndexId id, double time, out bool interpolated)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            return ring.Interpolate(time, out interpolated);
        }


        public SyncRecord Resolve(IndexId id, bool rising)
        {
            int slot;
            var ring = buffer.GetSlots(id, out slot)[slot];
            // Returns whichever handler the flag selects; either one may be null.
            return rising ? ring.RisingHandler : ring.FallingHandler;
        }

        public void Bind(IndexId id, T0 value)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].SetAndNotify(id, value);
        }

        public T0 Get(IndexId id)
        {
            int slot;
            SampleRing ring = buffer.GetSlots(id, out slot)[slot];
            return ring.Value;
        }

        public A Unbind<A>(IndexId id, A fallback) where A : class
        {
            int slot;
            var rings = buffer.GetSlots(id, out slot);
            // Returns fallback when the ring has no value or when its value is not an A.
            if (rings[slot].HasValue)
                return (rings[slot].Value as A) ?? fallback;
            return fallback;
        }

        public T0 Unbind(IndexId id, T0 fallback)
        {
            int slot;
            var rings = buffer.GetSlots(id, out slot);
            if (rings[slot].HasValue)
                return rings[slot].Value;
            return fallback;
        }

        public bool IsSet(IndexId id)
        {
            int slot;
            var rings = buffer.GetSlots(id, out slot);
            // Unlike the other lookups, this one tolerates a null result from GetSlots.
            return rings != null && rings[slot].HasValue;
        }

        public void Revert(IndexId id)
        {
            int slot;
            buffer.GetSlots(id, out slot)[slot].Revert();
        }

        public void Flush(IndexId id)
        {
            // Releases the id's storage in the buffer without touching any handle that still holds
            // the id.
            buffer.Release(id);
        }

        public static TrackedValue<T0> Create(Priority priority)
        {
            var id = buffer.Allocate();
            int slot;
            // Allocate reserves the id, and the ring's category and slots are set up before the
            // handle is returned.
            buffer.GetSlots(id, out slot)[slot].Initialize(priority);
            return new TrackedValue<T0>(id);
        }

        public static TrackedValue<T0> Create(Priority priority, T0 value)
        {
            var id = buffer.Allocate();
            int slot;
            // Seeds Value, HasValue and the Revert copy with value; no sample is recorded.
            buffer.GetSlots(id, out slot)[slot].InitializeWith(priority, value);
            return new TrackedValue<T0>(id);
        }

        /// <summary>
        /// Fixed storage for three samples without an array. Get returns a default TimedValue for
        /// any other index, and Set ignores any other index.
        /// </summary>
        private struct SampleSlots
        {
            TimedValue<T0> first, second, third;

            public TimedValue<T0> Get(int index)
            {
                if (index == 0) return first;
                if (index == 1) return second;
                if (index == 2) return third;
                return new TimedValue<T0>();
            }

            public void Set(int index, TimedValue<T0> sample)
            {
                if (index == 0) first = sample;
                else if (index == 1) second = sample;
                else if (index == 2) third = sample;
            }
        }

        /// <summary>
        /// Samples are kept newest first in logical order: logical index i maps to physical slot
        /// (head + i) mod 3, and count says how many slots hold valid samples. Value is the current
        /// value and is kept separately from the samples.
        /// </summary>
        private struct SampleRing
        {
            public T0 Value;
            T0 savedValue;
            /// <summary>
            /// wasSet and savedValue are written only by InitializeWith and read only by Revert.
            /// </summary>
            public bool wasSet, HasValue;
            public SampleSlots Slots;

            Priority category;
            public short head, count;
            byte flags;
            public SyncRecord RisingHandler, FallingHandler;

            public void Initialize(Priority priority)
            {
                SetCategory(priority);

                // Serializers are registered on first use, when the timeline's reader for T0 is
                // still null.
                if (Timeline<T0>.ValueReader == null)
                    NetSerializers.RegisterSerializers();

                // Fills all three slots, but count stays 0, so none of them counts as a sample
                // yet.
                for (int slot = 0; slot < SlotCount; ++slot)
                {
                    TimedValue<T0> sample = new TimedValue<T0>();
                    Slots.Set(slot, sample);
                    sample.Time = 0;
                    sample.Payload = Timeline<T0>.DefaultValueFactory();
                }
            }

            public void InitializeWith(Priority priority, T0 value)
            {
                Initialize(priority);
                wasSet = true;
                savedValue = value;
                Value = value;
                HasValue = true;
            }

            [App.Contracts.SecondMarker]
            public Priority GetCategory() { return category; }

            public void SetCategory(Priority priority) { category = priority; }

            [App.Contracts.SecondMarker]
            public byte GetFlags() { return flags; }

            public void SetFlags(byte value) { flags = value; }

            int SlotIndex(int offset)
            {
                // The % operator keeps the sign of the dividend, so negative offsets need a
                // correction: head 0 with offset -1 gives -1, which becomes 2.
                int index = (head + offset) % SlotCount;
                if (index >= 0)
                    return index;
                return index + SlotCount;
            }

            public void SetRisingHandler(SyncRecord handler) { RisingHandler = handler; }
            public void SetFallingHandler(SyncRecord handler) { FallingHandler = handler; }

            public bool HasSampleBefore(double time)
            {
                // True when the oldest sample is not later than time.
                return count > 0 && Slots.Get(SlotIndex(count - 1)).Time <= time;
            }

            public TimedValue<T0> FindOldestAtOrAfter(double time)
            {
                // Scans from the oldest sample toward the newest and returns the first one at or
                // after time, which is the oldest such sample.
                for (int index = count - 1; index >= 0; --index)
                {
                    if (Slots.Get(SlotIndex(index)).Time >= time)
                        return Slots.Get(SlotIndex(index));
                }
                return TimedValue<T0>.Empty;
            }

            public TimedValue<T0> FindFirstBefore(double time)
            {
                // Scans newest first and returns the newest sample that is older than time.
                for (int index = 0; index < count; ++index)
                {
                    if (Slots.Get(SlotIndex(index)).Time < time)
                        return Slots.Get(SlotIndex(index));
                }
                return TimedValue<T0>.Empty;
            }

            public object Interpolate(double time, out bool interpolated)
            {
                return InterpolateValue(time, out interpolated);
            }
            public T0 InterpolateValue(double time, out bool interpolated)
            {
                TimedValue<T0> after = FindOldestAtOrAfter(time);
                TimedValue<T0> before = FindFirstBefore(time);

                // A negative Time marks the Empty results of the two searches, and GetLatestTime
                // uses -1 in the same way. Both searches fail only when count is 0; when both
                // succeed, the default interpolator blends the two samples.
                if (after.Time < 0 && before.Time < 0)
                {
                    interpolated = false;
                    return Timeline<T0>.DefaultValueFactory();
                }
                else if (after.Time < 0)
                {
                    // The time is newer than every sample, so the value is extrapolated from the
                    // two newest samples, or from the newest one alone.
                    if (count >= 2) return Timeline<T0>.DefaultExtrapolator(Slots.Get(SlotIndex(0)), Slots.Get(SlotIndex(1)), time, out interpolated);
                    if (count == 1) return Timeline<T0>.DefaultExtrapolator(Slots.Get(SlotIndex(0)), TimedValue<T0>.Empty, time, out interpolated);

                    interpolated = false;
                    return Timeline<T0>.DefaultValueFactory();
                }
                else if (before.Time < 0)
                {
                    // The time is older than every sample, so the oldest sample is returned as it
                    // is, without extrapolating backward.
                    interpolated = false;
                    return after.Payload;
                }
                else
                    return Timeline<T0>.DefaultInterpolator(before, after, time, out interpolated);
            }

            public string Describe()
            {
                StringBuilder builder = new StringBuilder();
                Dump(count, builder);
                return builder.ToString();
            }

            public void Read(System.IO.BinaryReader reader, double time, bool skip)
            {
                // The value is read before skip is checked, so the reader always moves past it.
                T0 value = Timeline<T0>.ValueReader(reader);
                if (!skip)
                    Insert(value, time);
            }

            public T0 ReadValue(System.IO.BinaryReader reader, double time, bool skip)
            {
                T0 value = Timeline<T0>.ValueReader(reader);
                if (!skip)
                    Insert(value, time);
                return value;
            }

            public void Write(Context context, System.IO.BinaryWriter writer)
            {
                Timeline<T0>.ValueWriter(Value, writer);
            }

            public void WriteSmoothed(Context context, System.IO.BinaryWriter writer, double time)
            {
                T0 value = Value;
                // The written value is also recorded as a sample at time.
                Insert(value, time);
                Timeline<T0>.ValueWriter(value, writer);
            }

            public void Clear()
            {
                // Samples are dropped by count only; slot contents remain until they are
                // overwritten.
                count = 0;
            }

            public double GetLatestTime()
            {
                // Logical index 0 holds the newest sample; -1 means there are no samples.
                return count == 0 ? -1 : Slots.Get(SlotIndex(0)).Time;
            }

            public T0 GetLatestValue()
            {
                return count == 0 ? Timeline<T0>.DefaultValueFactory() : Slots.Get(SlotIndex(0)).Payload;
            }

            public void Dump(int limit, System.Text.StringBuilder builder)
            {
                // limit is clamped to count. Enumerable payloads are printed item by item inside
                // brackets.
                if (limit > count)
                    limit = count;

                for (int index = 0; index < limit; ++index)
                {
                    TimedValue<T0> sample = Slots.Get(SlotIndex(index));
                    builder.Append(index);
                    builder.Append(": ");
                    builder.Append(sample.Time);
                    builder.Append("\t");
                    System.Collections.IEnumerable items = null;
                    items = sample.Payload as System.Collections.IEnumerable;
                    if (items != null)
                    {
                        builder.Append('[');
                        foreach (object item in items)
                        {
                            builder.Append(item.ToString());
                            builder.Append(',');
                        }
                        builder.Append(']');
                    }
                    else
                        builder.Append(sample.Payload);
                    builder.Append("\n");
                }
            }

            public void Push(Context context, double time)
            {
                Insert(Value, time);
            }

            public void Insert(T0 value, double time)
            {
                // Walks from newest to oldest and places the new sample before the first sample it
                // is newer than, which keeps the times in descending order.
                for (int index = 0; index < count; ++index)
                {
                    if (time > Slots.Get(SlotIndex(index)).Time)
                    {
                        Slots.Get(SlotIndex(-1));
                        // Shifting entries 0 to index-1 back one physical slot and then
                        // decrementing head keeps those entries at the same logical positions. It
                        // also puts the new sample at logical index and turns the old oldest slot
                        // into the spare, so a full ring loses its oldest sample. For example,
                        // [5,3,1] plus 4 gives [5,4,3].
                        for (int shift = 0; shift < index; ++shift)
                            Slots.Set(SlotIndex(shift - 1), Slots.Get(SlotIndex(shift)));
                        Slots.Set(SlotIndex(index - 1), new TimedValue<T0>(time, value));
                        head--;
                        if (head < 0) head += SlotCount;
                        if (count < SlotCount) ++count;
                        return;
                    }
                    else if (index == count - 1)
                    {
                        // The time is not newer than any sample, so it is appended as the oldest
                        // when there is room and discarded otherwise. Equal times are placed after
                        // the existing sample.
                        if (count < SlotCount)
                        {
                            int last = count;
                            Slots.Set(SlotIndex(last), new TimedValue<T0>(time, value));
                            count++;
                        }
                        return;
                    }
                }

                // Reached only when count is 0; the first sample goes to logical index 0.
                if (count < SlotCount)
                {
                    int last = count;
                    Slots.Set(SlotIndex(last), new TimedValue<T0>(time, value));
                    count++;
                }
            }

            public bool Refresh(IndexId id, Context context, double time)
            {
                // With at least one sample, Value is replaced by the interpolated value at time
                // and the handlers are notified. They are notified again below, so twice in this
                // case.
                if (GetLatestTime() >= 0)
                {
                    bool interpolated;
                    Value = InterpolateValue(time, out interpolated);
                    HasValue = true;
                    NotifyChanged(id);
                }

                bool updated = ShouldUpdate(time);
                NotifyChanged(id);
                return updated;
            }

            bool ShouldUpdate(double time)
            {
                // The updater gets the two newest samples, or the newest sample and Empty when
                // fewer than two exist.
                return count > 1 ? Timeline<T0>.DefaultUpdater(Slots.Get(SlotIndex(0)), Slots.Get(SlotIndex(1)), time) : Timeline<T0>.DefaultUpdater(Slots.Get(SlotIndex(0)), TimedValue<T0>.Empty, time);
            }

            public void NotifyChanged(IndexId id)
            {
                Sender sender = new Sender(TrackedValueStore<T0>.TypeId, id);
                // The falling handler is notified before the rising one. The last argument is
                // false here and true in NotifyCommitted.
                if (FallingHandler != null)
                    FallingHandler.Notify(sender, false, false);
                if (RisingHandler != null)
                    RisingHandler.Notify(sender, false, false);
            }

            public void NotifyCommitted(IndexId id)
            {
                Sender sender = new Sender(TrackedValueStore<T0>.TypeId, id);
                if (FallingHandler != null)
                    FallingHandler.Notify(sender, false, true);
                if (RisingHandler != null)
                    RisingHandler.Notify(sender, false, true);
            }

            public void SetAndNotify(IndexId id, T0 value)
            {
                HasValue = true;
                Value = value;
                NotifyChanged(id);
            }

            internal void Revert()
            {
                // Restores the state InitializeWith saved; a ring set up only by Initialize gets
                // HasValue false and the default value.
                HasValue = wasSet;
                Value = savedValue;
            }
        }

        public void Release()
        {
            // Prints the buffer's display name and its peak usage to the console.
            System.Console.WriteLine(string.Format("{0}:{1}", TypeNames.GetDisplayName(buffer.GetType()), buffer.peakUsage));
        }
    }
}
