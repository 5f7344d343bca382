/*
 * Stores up to three timestamped values per entity in a circular buffer ordered newest first, and
 * turns them into a value for any requested time by interpolating between the keyframes around it
 * or extrapolating past the newest. Keyframes enter through InsertKeyframe, either from the
 * context via the getter or from a stream via Timeline's static ValueReader. Update pushes a
 * sampled value back through the setter, optionally passed through a bounds stage. Positions
 * always go through SlotIndex, which maps logical indices onto the array relative to head.
 * Initialize must run first, because it sets the delegates and allocates the keyframe array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Contracts;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;

namespace Profiles
{
    // Methods for Readonly Persistable Timeline Containers
    public partial class Timeline<T> : ISerializer
    {
        // Track is dependent state for entity container timelines.
        private struct Track
        {
            // extrapolation functions
            //    extrap    (A,B,t)  = f(t) for extrapolating after A and B
            private StatisticsMerge<T> interpolator;
            //    boundsExtrap    (A,B,t)  = f(t) for extrapolating only at the beginning of timeline
            private AreaCallback<T> extrapolator;
            //    update    (A,B,t)  = boolean indicating state has changed
            private PairComparer<T> updater;

            // timeline parameters
            //    setter
            private ItemHandler<T> setter;
            //    getter
            private ValueFactory<T> getter;

            // circular buffer storage structures
            //    arrays to hold time indices and time values to keep memory fragmentation down
            private TimedValue<T>[] keyframes;

            //    final starting position index of valid timeline
            private Priority clock;

            //    bound extrapolation parameters
            private SegmentTrack<T> boundsTrack;

            //    note : the resolution of the buffer sets the resolution of the edit buffer within the editor
            //           and inside the game, this resolution needs to be greater than the frame rate to allow
            //           for modifications that affect the current frame, if the timeline are stored on a tic
            //           based clock synced to 60hz the resolution should be 3  =  50ms per edit
            private const int BufferSize = 3;
            /// <summary>
            /// Physical slot of logical index 0, the newest keyframe. InsertKeyframe decrements it
            /// and wraps it back into 0..BufferSize-1.
            /// </summary>
            private short head;
            /// <summary>
            /// Number of valid keyframes, from 0 to BufferSize. Logical indices 0..count-1 run from
            /// the newest time to the oldest.
            /// </summary>
            private short count;

            //    maximum extrapolation time past last tic
            private byte flags;

            //    flexible variables used to add higher level functions to the inner state machine
            public SyncRecord Started;
            public SyncRecord Stopped;

            public Priority Clock
            {
                [SecondMarker]
                get
                {
                    return clock;
                }
                set
                {
                    clock = value;
                }
            }

            public byte Flags
            {
                [SecondMarker]
                get
                {
                    return flags;
                }
                set
                {
                    flags = value;
                }
            }

            /// <summary>
            /// Maps a logical index (0 = newest) to a physical slot. C#'s % keeps the sign of the
            /// dividend, so a negative result is lifted back into range. For example, with head 0,
            /// index -1 gives -1 % 3 = -1 and then 2, which is the slot just behind head that
            /// InsertKeyframe reuses.
            /// </summary>
            private int SlotIndex(int q)
            {
                int r = (head + q) % BufferSize;
                return r >= 0 ? r : r + BufferSize;
            }

            public void SetStartedListener(SyncRecord q)
            {
                Started = q;
            }

            public void SetStoppedListener(SyncRecord q)
            {
                Stopped = q;
            }

            /// <summary>
            /// Timeline.Create calls this right after allocating a slot. A null delegate argument
            /// falls back to the matching public static default, and the method throws if that
            /// default is null too. The bounds stage is created only when both of the last two
            /// delegates are given; otherwise Update skips it.
            /// </summary>
            public void Initialize(Priority q, ValueFactory<T> r, ItemHandler<T> s,
                StatisticsMerge<T> t = null, AreaCallback<T> u = null, PairComparer<T> v = null,
                StatisticsMerge<T> w = null, AreaCallback<T> x = null)
            {
                Clock = q;

                if (ValueReader == null)
                {
                    NetSerializers.RegisterSerializers();
                }

                setter = s;
                getter = r;

                interpolator = t ?? DefaultInterpolator;
                extrapolator = u ?? DefaultExtrapolator;
                updater = v ?? DefaultUpdater;

                if (interpolator == null)
                {
                    throw new Exception("No interpol function provided");
                }
                if (extrapolator == null)
                {
                    throw new Exception("No extrapol function provided");
                }
                if (updater == null)
                {
                    throw new Exception("No update function provided");
                }

                // optional second extrapolation stage
                if (w != null && x != null)
                {
                    boundsTrack = new SegmentTrack<T>(DefaultValueFactory(), w, x);
                }

                keyframes = new TimedValue<T>[BufferSize];

                for (int y = 0; y < BufferSize; y++)
                {
                    TimedValue<T> z;
                    z = default(TimedValue<T>);
                    keyframes[y] = z;
                    z.Time = 0;
                    z.Payload = DefaultValueFactory();
                }
            }

            /// <summary>
            /// True when the oldest buffered keyframe (logical index count-1, the smallest time) is
            /// at or before q. False when the buffer is empty.
            /// </summary>
            public bool ReachedLastKeyframe(double q)
            {
                return count > 0 && keyframes[SlotIndex(count - 1)].Time <= q;
            }

            /// <summary>
            /// Scans from oldest to newest and returns the earliest keyframe whose time is at or
            /// after q. With times [10, 7, 5], q 8 returns the keyframe at 10, and q 7 returns 7
            /// itself.
            /// </summary>
            public TimedValue<T> FindNextKeyframe(double q)
            {
                for (int r = count - 1; r >= 0; r--)
                {
                    if (keyframes[SlotIndex(r)].Time >= q)
                    {
                        return keyframes[SlotIndex(r)];
                    }
                }
                // no valid upper bounding tic
                return TimedValue<T>.Empty;
            }

            /// <summary>
            /// Scans from newest to oldest and returns the latest keyframe strictly before q. With
            /// times [10, 7, 5], q 8 returns 7, while q 5 finds none.
            /// </summary>
            public TimedValue<T> FindPreviousKeyframe(double q)
            {
                for (int r = 0; r < count; r++)
                {
                    if (keyframes[SlotIndex(r)].Time < q)
                    {
                        return keyframes[SlotIndex(r)];
                    }
                }
                // no valid lower bounding tic
                return TimedValue<T>.Empty;
            }

            public object SampleObject(double q, out bool r)
            {
                return Sample(q, out r);
            }

            /// <summary>
            /// Callers detect a missing bounding keyframe by its negative Time. The out flag is
            /// false when the buffer is empty or q is at or before the oldest keyframe; otherwise
            /// the extrapolator or interpolator sets it. Example with [10, 7, 5]: q 8 interpolates
            /// between 7 and 10, q 12 extrapolates from the newest two (10 and 7), and q 3 returns
            /// the payload at 5.
            /// </summary>
            public T Sample(double q, out bool r)
            {
                TimedValue<T> s = FindNextKeyframe(q);
                TimedValue<T> t = FindPreviousKeyframe(q);
                if (s.Time < 0 && t.Time < 0)
                {
                    // no valid values
                    r = false;
                    return DefaultValueFactory();
                }
                if (s.Time < 0)
                {
                    // no upper bound value, do an upper extrapolation?
                    if (count >= 2)
                    {
                        return extrapolator(keyframes[SlotIndex(0)], keyframes[SlotIndex(1)], q, out r);
                    }
                    if (count == 1)
                    {
                        return extrapolator(keyframes[SlotIndex(0)], s, q, out r);
                    }
                    r = false;
                    return DefaultValueFactory();
                }
                if (t.Time < 0)
                {
                    // no low bound value, straight extrapolation
                    r = false;
                    return s.Payload;
                }
                return interpolator(t, s, q, out r);
            }

            /// <summary>
            /// The value is always read so the stream stays aligned for whatever follows. It is
            /// stored at time r only when the flag s is false.
            /// </summary>
            public void ReadKeyframe(BinaryReader q, double r, bool s)
            {
                T t = ValueReader(q);
                if (!s)
                {
                    InsertKeyframe(t, r);
                }
            }

            /// <summary>
            /// Same as ReadKeyframe, but it also returns the value read, whether or not it was
            /// stored.
            /// </summary>
            public T ReadValue(BinaryReader q, double r, bool s)
            {
                T t = ValueReader(q);
                if (!s)
                {
                    InsertKeyframe(t, r);
                }
                return t;
            }

            /// <summary>
            /// Writes the context's current value without recording it, unlike WriteKeyframe, which
            /// first stores it at time s.
            /// </summary>
            public void WriteValue(Context q, BinaryWriter r)
            {
                ValueWriter(getter(q), r);
            }

            public void WriteKeyframe(Context q, BinaryWriter r, double s)
            {
                T t = getter(q);
                InsertKeyframe(t, s);
                ValueWriter(t, r);
            }

            public void Reset()
            {
                // Only count is zeroed; head and the old slot contents remain and are overwritten
                // by later inserts.
                count = 0;
                if (boundsTrack != null)
                {
                    boundsTrack.Initialize(DefaultValueFactory());
                }
            }

            public double Time
            {
                get
                {
                    // Time and Value expose the newest keyframe, falling back to -1 and the
                    // default value when the buffer is empty.
                    return count != 0 ? keyframes[SlotIndex(0)].Time : -1;
                }
            }

            public T Value
            {
                get
                {
                    return count != 0 ? keyframes[SlotIndex(0)].Payload : DefaultValueFactory();
                }
            }

            /// <summary>
            /// Appends up to q keyframes, newest first, one line each: index, time, a tab, then the
            /// payload. Enumerable payloads are written element by element inside brackets, with a
            /// comma after each element.
            /// </summary>
            public void Describe(int q, StringBuilder r)
            {
                if (q > count)
                {
                    q = count;
                }
                for (int s = 0; s < q; s++)
                {
                    TimedValue<T> t = keyframes[SlotIndex(s)];
                    r.Append(s);
                    r.Append(": ");
                    r.Append(t.Time);
                    r.Append("\t");

                    var enumerable = t.Payload as IEnumerable;
                    if (enumerable != null)
                    {
                        r.Append('[');
                        foreach (var elm in enumerable)
                        {
                            r.Append(elm.ToString());
                            r.Append(',');
                        }
                        r.Append(']');
                    }
                    else
                    {
                        r.Append(t.Payload);
                    }

                    r.Append("\n");
                }
            }

            public void LogState()
            {
                var q = new StringBuilder();
                Describe(count, q);
                Log.Write(q.ToString(), Log.LogLevel.Info);
            }

            public void AddKeyframe(Context q, double r)
            {
                InsertKeyframe(getter(q), r);
            }

            /// <summary>
            /// Keeps the newest-first order. The loop finds the first keyframe older than r and
            /// inserts just before it, so equal times go after existing ones. The slot behind head
            /// (logical -1) is reused. When the buffer is full, that slot is the oldest keyframe,
            /// so the oldest one is dropped. If r is not newer than any keyframe, it is appended
            /// only while space remains; otherwise it is discarded.
            /// </summary>
            public void InsertKeyframe(T q, double r)
            {
                for (int s = 0; s < count; s++)
                {
                    if (r > keyframes[SlotIndex(s)].Time)
                    {
                        // shift all slots below us down
                        TimedValue<T> t = keyframes[SlotIndex(-1)];
                        // Keyframes newer than r move back one slot and keep their logical indices
                        // once head is decremented. Example: head 0, times [10, 5], r 7 gives s =
                        // 1; slot 2 receives 10, slot 0 gets 7, head wraps to 2, and the order
                        // becomes [10, 7, 5] with count 3.
                        for (int u = 0; u < s; u++)
                        {
                            keyframes[SlotIndex(u - 1)] = keyframes[SlotIndex(u)];
                        }
                        keyframes[SlotIndex(s - 1)] = t;
                        keyframes[SlotIndex(s - 1)].Time = r;
                        keyframes[SlotIndex(s - 1)].Payload = q;
                        --head;
                        if (head < 0)
                        {
                            head += BufferSize;
                        }
                        if (count < (BufferSize))
                        {
                            ++count;
                        }
                        return;
                    }
                }
                if (count < (BufferSize))
                {
                    int v = count;
                    keyframes[SlotIndex(v)].Time = r;
                    keyframes[SlotIndex(v)].Payload = q;
                    ++count;
                }
            }

            /// <summary>
            /// Pushes a value for time s into the context and returns the updater's verdict. With a
            /// bounds stage, a valid sample feeds that stage with the next keyframe. If s is past
            /// the newest keyframe, the stage is fed a sample taken 50 units later instead, and the
            /// context receives the stage's value at s. An invalid sample is assigned to the stage
            /// and set directly. The stopped notification is raised every time.
            /// </summary>
            public bool Update(IndexId q, Context r, double s)
            {
                bool t;
                bool u;
                if (boundsTrack == null)
                {
                    // bounds extrapolation functions are disabled
                    setter(r, Sample(s, out t));
                    u = NeedsUpdate(s);
                }
                else
                {
                    T v = Sample(s, out t);
                    if (t)
                    {
                        // we got a value, check if we need extrapolation after this
                        TimedValue<T> w = FindNextKeyframe(s);
                        T x;
                        if (w.Time < 0)
                        {
                            // set a value after 50ms, the actual request
                            double y = s + 50;
                            T z;
                            z = Sample(y, out t);
                            // remeber that value
                            boundsTrack.Update(z, y);
                        }
                        else
                        {
                            // remember this value
                            boundsTrack.Update(w.Payload, w.Time);
                        }
                        //extrapolate
                        x = boundsTrack.Evaluate(s);
                        setter(r, x);
                        // The check runs 50 units earlier, matching the look-ahead used to feed
                        // the bounds stage.
                        u = NeedsUpdate(s - 50);
                    }
                    else
                    {
                        // we have no valid value
                        boundsTrack.Assign(v, s);
                        setter(r, v);
                        u = NeedsUpdate(s);
                    }
                }
                RaiseStopped(q);
                return u;
            }

            /// <summary>
            /// Passes the updater the newest two keyframes. With fewer than two, the empty keyframe
            /// replaces the second.
            /// </summary>
            private bool NeedsUpdate(double q)
            {
                // check if we need a further upper update
                if (count > 1)
                {
                    // we have some buffered value
                    return updater(keyframes[SlotIndex(0)], keyframes[SlotIndex(1)], q);
                }
                return updater(keyframes[SlotIndex(0)], TimedValue<T>.Empty, q);
            }

            /// <summary>
            /// Notifies the Stopped listener and then the Started one, both with a last argument of
            /// false. RaiseStarted differs only in passing true.
            /// </summary>
            public void RaiseStopped(IndexId q)
            {
                var r = new Sender(SerializerId, q);

                if (Stopped != null)
                {
                    Stopped.Notify(r, false, false);
                }

                if (Started != null)
                {
                    Started.Notify(r, false, false);
                }
            }

            public void RaiseStarted(IndexId q)
            {
                var r = new Sender(SerializerId, q);
                if (Stopped != null)
                {
                    Stopped.Notify(r, false, true);
                }

                if (Started != null)
                {
                    Started.Notify(r, false, true);
                }
            }
        }
    }
}
