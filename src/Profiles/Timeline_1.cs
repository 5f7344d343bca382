/*
 * Exposes per-entity timeline tracks through the serializer interface. Each instance method takes
 * an entity id, resolves the matching Track inside a static SampleBuffer, and forwards the call to
 * it. Create allocates and initializes a slot and returns a sender tagged with this type's
 * serializer id; Flush gives the slot back. The public static delegates supply fallback behaviour
 * and the value reader and writer that every Track uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        // extrapolation functions
        //    extrap    (A,B,t)  = f(t) for extrapolating after A and B
        public static StatisticsMerge<T> DefaultInterpolator = NetSerializers.PickLatest<T>;
        //    boundsExtrap    (A,B,t)  = f(t) for extrapolating only at
        //                               the beginning of timeline
        public static AreaCallback<T> DefaultExtrapolator = NetSerializers.KeepCurrent<T>;
        //    update    (A,B,t)  = boolean indicating state has changed
        public static PairComparer<T> DefaultUpdater = NetSerializers.HasFreshValue<T>;

        // value serialization
        //    reader
        public static StatisticsReader<T> ValueReader;
        //    writer
        public static StatisticsWriter<T> ValueWriter;

        /// <summary>
        /// Supplies the fallback value whenever a track has no keyframe to return.
        /// </summary>
        public static Producer<T> DefaultValueFactory = () => default(T);

        /// <summary>
        /// Counts distinct owners of Stopped listeners whose Removed is set. Identity comparison keeps
        /// owners that are separate objects but compare equal from being merged.
        /// </summary>
        private static void LogUnfreedTimelines()
        {
            var unfreed = new HashSet<Context>(IdentityComparer<Context>.Instance);
            foreach (var tc in Tracks.slotArrays.Where(q => q != null).SelectMany(q => q))
            {
                if (tc.Stopped != null)
                {
                    var tl = tc.Stopped.Owner();
                    if (tl.Removed)
                    {
                        unfreed.Add(tl);
                    }
                }
            }

            Log.Write("Unfreed Timelines : " + unfreed.Count, Log.LogLevel.Info);
        }

        /// <summary>
        /// Each per-entity method calls the Track element directly inside the array returned by
        /// GetSlots. Track is a struct, so copying it into a local first would change only the
        /// copy.
        /// </summary>
        public void Read(IndexId q, BinaryReader r, double s, bool t)
        {
            int u;
            Tracks.GetSlots(q, out u)[u].ReadKeyframe(r, s, t);
        }

        public void Update(IndexId q, Context r, double s)
        {
            int t;
            Tracks.GetSlots(q, out t)[t].AddKeyframe(r, s);
        }

        public void Write(IndexId q, Context r, BinaryWriter s)
        {
            int t;
            Tracks.GetSlots(q, out t)[t].WriteValue(r, s);
        }

        public void WriteScaled(IndexId q, Context r, BinaryWriter s, double t)
        {
            int u;
            Tracks.GetSlots(q, out u)[u].WriteKeyframe(r, s, t);
        }

        public void Append(IndexId q, int r, System.Text.StringBuilder s)
        {
            int t;
            Tracks.GetSlots(q, out t)[t].Describe(r, s);
        }

        public void LogTrack(IndexId q)
        {
            int r;
            Tracks.GetSlots(q, out r)[r].LogState();
        }

        public bool TryUpdate(IndexId q, Context r, double s)
        {
            int t;
            return Tracks.GetSlots(q, out t)[t].Update(q, r, s);
        }

        /// <summary>
        /// Only this method checks for a missing slot array; the others index the result directly.
        /// </summary>
        public void Initialize(IndexId q)
        {
            int r;
            Track[] s = Tracks.GetSlots(q, out r);
            if (s != null)
            {
                s[r].RaiseStopped(q);
            }
        }

        public void Shutdown(IndexId q)
        {
            int r;
            Tracks.GetSlots(q, out r)[r].Reset();
        }

        public byte ReadByte(IndexId q)
        {
            int r;
            return Tracks.GetSlots(q, out r)[r].Flags;
        }

        public void SetFlags(IndexId q, byte r)
        {
            int s;
            Tracks.GetSlots(q, out s)[s].Flags = r;
        }

        public double ReadDouble(IndexId q)
        {
            int r;
            return Tracks.GetSlots(q, out r)[r].Time;
        }

        /// <summary>
        /// Bind sets the Started listener and Unbind sets the Stopped one. Resolve returns Started
        /// when its flag is true and Stopped otherwise.
        /// </summary>
        public void Bind(IndexId q, SyncRecord r)
        {
            int s;
            Tracks.GetSlots(q, out s)[s].SetStartedListener(r);
        }

        public void Unbind(IndexId q, SyncRecord r)
        {
            int s;
            Tracks.GetSlots(q, out s)[s].SetStoppedListener(r);
        }

        public Priority GetPriorityOf(IndexId q)
        {
            int r;
            return Tracks.GetSlots(q, out r)[r].Clock;
        }

        public void Reset(IndexId q)
        {
            int r;
            Tracks.GetSlots(q, out r)[r].RaiseStarted(q);
        }

        public SyncRecord Resolve(IndexId q, bool r)
        {
            int s;
            return r ? Tracks.GetSlots(q, out s)[s].Started : Tracks.GetSlots(q, out s)[s].Stopped;
        }

        /// <summary>
        /// Reports every entity as changed, whatever its state.
        /// </summary>
        public bool IsDirty(IndexId q)
        {
            return true;
        }

        public object Evaluate(IndexId q, double r, out bool s)
        {
            int t;
            return Tracks.GetSlots(q, out t)[t].SampleObject(r, out s);
        }

        /// <summary>
        /// Allocates a slot and runs the track's Initialize with the given delegates, so a missing
        /// default throws here. Returns a sender that pairs this type's serializer id with the new
        /// entity id.
        /// </summary>
        public static Sender Create(Priority q, ValueFactory<T> r, ItemHandler<T> s,
            StatisticsMerge<T> t = null, AreaCallback<T> u = null, PairComparer<T> v = null,
            StatisticsMerge<T> w = null, AreaCallback<T> x = null)
        {
            IndexId mid = Tracks.Allocate();

            int mid2;
            Tracks.GetSlots(mid, out mid2)[mid2].Initialize(q, r, s, t, u, v, w, x);
            return new Sender(SerializerId, mid);
        }

        public void Flush(IndexId q)
        {
            Tracks.Release(q);
        }

        /// <summary>
        /// Prints the buffer's display name, built by GetDisplayName, followed by its peak usage.
        /// </summary>
        public void Release()
        {
            Console.WriteLine(string.Format("{0}:{1}", Tracks.GetType().GetDisplayName(), Tracks.peakUsage));
        }

        /// <summary>
        /// Static fields are per closed generic type, so each T registers its own Timeline instance
        /// under its own id and keeps its own track buffer.
        /// </summary>
        private static int SerializerId = Sender.Register(new Timeline<T>());
        private static SampleBuffer<Track> Tracks = new SampleBuffer<Track>();
    }
}
