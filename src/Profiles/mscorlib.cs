/*
 * Synchronizes per-entity state over a binary stream. SyncFactory prepares a context and builds a
 * SyncRecord over the senders its Serialize call produces. Each sender's position is its bit in
 * two 64-bit masks. Notify marks a sender dirty. Write emits a bitmask header and then the
 * payloads it selects. Read decodes the header and feeds each flagged payload to its sender. Tick
 * reports whether any sender is still dirty or active, and Reset clears all dirty bits together.
 * SyncedEntity is a controller that only stores its callbacks and enabled flag; every other member
 * returns a fixed value or does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Profiles;

namespace Profiles
{
    /// <summary>
    /// Apart from the callback and enabled accessors, every member either returns a constant, an
    /// empty collection or null, or has an empty body, so it can stand in wherever a controller is
    /// required.
    /// </summary>
    internal class SyncedEntity : Callbacks.IController
    {
        private Callbacks.ChunkWriter target;

        private Callbacks.DataReceived source;

        private Callbacks.IndexChanged indexHandler;

        private Callbacks.IndexHandler state;

        private EventHandler changed;

        private Action finished;

        public bool Enabled()
        {
            return enabled;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public Callbacks.ChunkWriter Target()
        {
            return target;
        }

        public void SetTarget(Callbacks.ChunkWriter value)
        {
            target = value;
        }

        public Callbacks.DataReceived Source()
        {
            return source;
        }

        public void SetSource(Callbacks.DataReceived value)
        {
            source = value;
        }

        public Callbacks.IndexChanged IndexHandler()
        {
            return indexHandler;
        }

        public void SetIndexHandler(Callbacks.IndexChanged value)
        {
            indexHandler = value;
        }

        public Callbacks.IndexHandler State()
        {
            return state;
        }

        public void SetState(Callbacks.IndexHandler value)
        {
            state = value;
        }

        public EventHandler Changed()
        {
            return changed;
        }

        public void SetChanged(EventHandler value)
        {
            changed = value;
        }

        public void SetFinished(Action value)
        {
            finished = value;
        }

        public Action Finished()
        {
            return finished;
        }

        /// <summary>
        /// Starts true, so a new instance reports itself enabled until SetEnabled(false) is called.
        /// </summary>
        private bool enabled = true;

        public SyncedEntity()
        {
        }

        public string Title()
        {
            return "";
        }

        public Task<bool> ConnectAsync(string name, bool force)
        {
            return Task.FromResult(false);
        }

        public bool CreatePrivateRoom(string name, int index)
        {
            return false;
        }

        public bool CreatePublicRoom(int index)
        {
            return false;
        }

        public void Restart()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Both tick fields are taken from Environment.TickCount, milliseconds since system start,
        /// when the instance is constructed.
        /// </summary>
        internal int startTick = Environment.TickCount;

        internal int queueLimit = 10;

        internal int lastSeenTick = Environment.TickCount;

        internal int retryLimit = 10;

        public int GetPriority()
        {
            return -1;
        }

        public void Finish()
        {
        }

        public int GetLocalPlayerIndex()
        {
            return -1;
        }

        public int GetTimeout()
        {
            return -1;
        }

        /// <summary>
        /// Fixed at 4 and independent of any state held by the instance.
        /// </summary>
        public int GetSessionKeyLength()
        {
            return 4;
        }

        public Callbacks.ServerEntry CreateView()
        {
            return null;
        }

        public Callbacks.ClientIdentity Find(int index)
        {
            return null;
        }

        public Callbacks.PacketKind GetPacketKind()
        {
            return Callbacks.PacketKind.Timeout;
        }

        public int GetLastErrorCode()
        {
            return 0;
        }

        public bool IsReady()
        {
            return false;
        }

        public bool HasPending()
        {
            return false;
        }

        public bool CanAccept(int index)
        {
            return false;
        }

        public void JoinPrivateRoom(string name)
        {
        }

        public bool JoinRandomRoom(int index)
        {
            return false;
        }

        public void LeaveRoom()
        {
        }

        /// <summary>
        /// Each of these collection getters builds a new empty array or list on every call, never
        /// null, so callers can enumerate the result without a check.
        /// </summary>
        public IReadOnlyCollection<PlayerInfo> GetItems2()
        {
            return new PlayerInfo[] { };
        }

        public IReadOnlyCollection<Callbacks.ClientIdentity> GetMatches()
        {
            return new Callbacks.ClientIdentity[] { };
        }

        public IReadOnlyCollection<PlayerInfo> GetPlayers()
        {
            return new PlayerInfo[] { };
        }

        public IReadOnlyCollection<Callbacks.ServerEntry> GetPackets()
        {
            return new Callbacks.ServerEntry[] { };
        }

        public bool UpdateRoom(Callbacks.ServerEntry entry)
        {
            return false;
        }

        public void SendChunk(byte channel, byte[] data, int offset, int length, bool reliable)
        {
        }

        public void SendChunkTagged(byte channel, byte[] data, int offset, int length, bool reliable, int tag)
        {
        }

        public void SendBuffer(byte channel, byte[] data, bool reliable)
        {
        }

        public void Broadcast(string message)
        {
        }

        public void Load(IReadOnlyCollection<PlayerInfo> players)
        {
        }

        public void Commit()
        {
        }

        public void Flush()
        {
        }

        public void Shutdown()
        {
        }

        public IEnumerable<Callbacks.RegionCode> GetItems()
        {
            return new List<Callbacks.RegionCode>();
        }

        public bool Exists(string name)
        {
            return false;
        }

        public string GetLabel()
        {
            return "";
        }

        public void SetName(string name)
        {
        }

        public char GetRegionCode()
        {
            return 'x';
        }

        public string GetRegionForCode(char separator)
        {
            return "";
        }

        public void SetVisible(bool visible)
        {
        }

        /// <summary>
        /// Ignores the argument and returns the same instance, so chained calls keep working on
        /// this object.
        /// </summary>
        public Callbacks.IController Configure(bool value)
        {
            return this;
        }

        public void Pause()
        {
        }

        public void Clear()
        {
        }

        public void Subscribe(Action<bool> callback)
        {
        }

        public void WriteChunk(byte channel, byte[] data, int offset, int length, bool reliable)
        {
        }

        public void WriteChunkIndexed(byte channel, byte[] data, int offset, int length, bool reliable, int index)
        {
        }

        public void SetRoomFlags(int position)
        {
        }
    }
}

namespace Statistics
{
    public class SyncFactory
    {
        /// <summary>
        /// Initialize runs first unless the context is initialized, so the buffer Serialize fills is ready before
        /// the record is built.
        /// </summary>
        public static SyncRecord Create(Scripting.Context context, bool bound)
        {
            if (!context.IsInitialized)
                context.Initialize();
            // Starts from the type's default and is filled by Serialize through the ref parameter
            // before the record is built from it.
            Callbacks.LqBuffer records = default(Callbacks.LqBuffer);
            context.Serialize(ref records);
            return new SyncRecord(context, ref records, bound);
        }
    }
}

namespace Statistics
{
    public class SyncRecord
    {
        /// <summary>
        /// Tests one bit of the mask, e.g. bit 3 checks the value 8. C# uses only the low six bits
        /// of a shift count on a ulong.
        /// </summary>
        public static bool GetBit(ref ulong mask, int bit)
        {
            return (mask & ((ulong)1 << bit)) != 0;
        }

        /// <summary>
        /// Sets or clears a single bit in place through the ref, leaving all other bits unchanged.
        /// </summary>
        public static void SetBit(ref ulong mask, int bit, bool value)
        {
            if (value)
            {
                mask |= ((ulong)1 << bit);
            }
            else
            {
                mask &= ~((ulong)1 << bit);
            }
        }

        /// <summary>
        /// Senders indexed by position; each index is also that sender's bit in dirtyMask,
        /// activeMask and the stream header.
        /// </summary>
        private Callbacks.LqBuffer records;

        /// <summary>
        /// A bit is set by Notify when its sender reports a change; bits are cleared only all at
        /// once, by Reset.
        /// </summary>
        private ulong dirtyMask;

        /// <summary>
        /// Marks senders that Tick should still ask through Contains; set for every sender at
        /// construction and again by Read, cleared by Tick.
        /// </summary>
        private ulong activeMask;

        public StatisticsChangedHandler Changed;

        private Scripting.Context context;

        public Scripting.Context Owner()
        {
            return context;
        }

        public int Id()
        {
            return this.context.EntityId;
        }

        /// <summary>
        /// Drops every dirty bit and the pending flag together, so the next Write sends only locked
        /// senders unless Notify marks more.
        /// </summary>
        public void Reset()
        {
            this.pending = false;
            this.dirtyMask = 0;
        }

        /// <summary>
        /// True only while Tick runs, so that Notify calls raised during it are ignored unless
        /// forced.
        /// </summary>
        private bool ticking;

        private bool bound;

        public int Slot = -1;

        /// <summary>
        /// Starts true, so a newly built record counts as pending until the first Reset.
        /// </summary>
        private bool pending = true;

        public SyncRecord(Scripting.Context context, ref Callbacks.LqBuffer records, bool bound)
        {
            this.context = context;
            this.records = records;
            this.bound = bound;
            // One bit per sender. Three senders give (1 << 3) - 1 = 7, binary 111, so every sender
            // starts active.
            this.activeMask = ((ulong)1 << this.records.count) - 1;
            for (int index = 0; index < this.records.count; index++)
            {
                Profiles.Sender sender = this.records[index];
                if (bound)
                {
                    // Bound records attach senders with Bind and unbound ones with Unbind; Flush
                    // later makes the same choice with null.
                    sender.Bind(this);
                }
                else
                {
                    sender.Unbind(this);
                }
                // Stores the position on the sender, so Notify can find the sender's dirty bit
                // from the sender alone.
                sender.Flags = (byte)index;
            }
        }

        public void Flush()
        {
            for (int index = 0; index < this.records.count; index++)
            {
                Profiles.Sender sender = this.records[index];
                if (this.bound)
                {
                    // Detaches the sender by passing null to the same call the constructor used to
                    // attach this record.
                    sender.Bind(null);
                }
                else
                {
                    sender.Unbind(null);
                }
                // Senders are released only when the context is no longer active; otherwise they are
                // kept after being detached. A context reused after the release (the view's shared
                // camera) makes new ones in Initialize before its next record binds them.
                if (!this.context.IsActive)
                {
                    sender.TryRelease();
                    // Create checks this flag, so the next record built for this context calls
                    // Initialize again.
                    this.context.IsInitialized = false;
                }
            }
        }

        /// <summary>
        /// Unbound records and Medium senders always pass. Other senders also pass when there is no
        /// active screen, or when the context is neither dirty nor set in its Slots. Otherwise a
        /// Low sender passes only when the screen's priority equals the context's slot value
        /// (default -1), a High sender passes only when the screen has pending data, and any other
        /// kind is refused.
        /// </summary>
        private bool IsAllowed(Profiles.Sender sender)
        {
            if (!this.bound || sender.Kind == Callbacks.Priority.Medium)
            {
                return true;
            }
            if (GameApp.GetActiveScreen() != null)
            {
                if (this.context.GetDirty() || this.context.Slots.IsSet(this.context))
                {
                    if (sender.Kind == Callbacks.Priority.Low)
                    {
                        return GameApp.GetActiveScreen().GetPriority() == this.context.Slots.GetOrDefault2(-1, this.context);
                    }
                    return sender.Kind == Callbacks.Priority.High && GameApp.GetActiveScreen().HasPending();
                }
            }
            return true;
        }

        public void Notify(Profiles.Sender sender, bool changed, bool force)
        {
            // A true changed flag only raises Changed; it leaves the dirty bit and pending
            // untouched.
            if (changed)
            {
                if (this.Changed != null)
                {
                    this.Changed(this, changed);
                }
            }
            else if ((!this.ticking || force) && this.IsAllowed(sender))
            {
                // Marks the sender's bit from its Flags: a sender at position 2 sets the value 4.
                SetBit(ref this.dirtyMask, (int)sender.Flags, true);
                if (this.Changed != null)
                {
                    this.Changed(this, changed);
                }
                this.pending = true;
            }
        }

        /// <summary>
        /// Walks the senders from last to first, shifting each new bit in at the bottom. Each byte
        /// therefore holds eight consecutive senders with the lowest index in bit 0, and the
        /// highest-index group is written first. With ten senders, the first byte carries senders 9
        /// to 2 and the second carries senders 1 and 0.
        /// </summary>
        private void WriteMask(BinaryWriter writer, bool full)
        {
            if (this.records.count == 0)
            {
                return;
            }
            int bits = 0;
            int written = 0;
            for (int index = this.records.count - 1; index >= 0; index--)
            {
                bits <<= 1;
                int previous = bits;
                int bit;
                // A bit is 1 when the sender is dirty, or when it is locked and full is false;
                // this is the same rule Write uses to pick payloads.
                if ((full || !this.records[index].IsLocked) && !GetBit(ref this.dirtyMask, index))
                {
                    bit = 0;
                }
                else
                {
                    bit = 1;
                }
                bits = previous | bit;
                written++;
                if (written % 8 == 0)
                {
                    writer.Write((byte)bits);
                    bits = 0;
                }
            }
            // Flushes the last, partial group, so the header is always count / 8 bytes rounded up.
            if (written % 8 != 0)
            {
                writer.Write((byte)bits);
            }
        }

        /// <summary>
        /// Reverses WriteMask by reading the full bytes first, then shifting by the size of the
        /// partial group. With ten senders: fullBytes is 1 and remainder is 2, so the first byte
        /// moves up to bits 9 to 2 and the second fills bits 1 and 0. Bit k of the result belongs
        /// to sender k.
        /// </summary>
        private int ReadMask(BinaryReader reader)
        {
            int total = this.records.count;
            if (total == 0)
            {
                return 0;
            }
            int remainder = total % 8;
            int fullBytes = total / 8;
            int mask = 0;
            for (int index = 0; index < fullBytes; index++)
            {
                mask <<= 8;
                mask |= reader.ReadByte();
            }
            if (remainder > 0)
            {
                mask <<= remainder;
                mask |= reader.ReadByte();
            }
            return mask;
        }

        public void Read(BinaryReader reader, double time, bool full = false)
        {
            int mask = this.ReadMask(reader);
            // Payloads are consumed in index order, which matches the order Write emits them.
            for (int index = 0; index < this.records.count; index++)
            {
                Profiles.Sender sender = this.records[index];
                if ((mask & 1) == 1)
                {
                    sender.Read(reader, time, full);
                    // A sender that has just received data becomes active again, so Tick resumes
                    // checking it.
                    SetBit(ref this.activeMask, index, true);
                }
                mask >>= 1;
                // Stops once no flagged senders remain, so senders after the last set bit are not
                // visited.
                if (mask == 0)
                {
                    break;
                }
            }
        }

        public void Write(BinaryWriter writer, double time, bool full)
        {
            // Write produces the header before any payload, so Read can learn which payloads
            // follow.
            this.WriteMask(writer, full);
            if (this.bound)
            {
                for (int index = 0; index < this.records.count; index++)
                {
                    // Same selection as WriteMask: a clean sender is skipped unless it is locked
                    // and full is false, so the payloads line up with the header bits.
                    if (full || !this.records[index].IsLocked)
                    {
                        if (!GetBit(ref this.dirtyMask, index))
                        {
                            continue;
                        }
                    }
                    // Only bound records pass the time to the sender's Write.
                    this.records[index].Write(this.context, writer, time);
                }
                return;
            }
            for (int index = 0; index < this.records.count; index++)
            {
                if (full || !this.records[index].IsLocked)
                {
                    if (!GetBit(ref this.dirtyMask, index))
                    {
                        continue;
                    }
                }
                this.records[index].Write(this.context, writer);
            }
        }

        /// <summary>
        /// Calls Clear on every sender; neither mask is changed.
        /// </summary>
        public void Commit()
        {
            for (int index = 0; index < this.records.count; index++)
            {
                this.records[index].Clear();
            }
        }

        /// <summary>
        /// Returns true if any sender is dirty, or is active and still reports Contains for the
        /// adjusted time.
        /// </summary>
        public bool Tick(double time)
        {
            this.ticking = true;
            bool active = false;
            // The time each sender checks is shifted by the context's Mass.
            time += this.context.Mass;
            for (int index = 0; index < this.records.count; index++)
            {
                Profiles.Sender sender = this.records[index];
                if (!GetBit(ref this.dirtyMask, index))
                {
                    if (GetBit(ref this.activeMask, index))
                    {
                        if (sender.Contains(this.context, time))
                        {
                            active = true;
                        }
                        else
                        {
                            // Once Contains fails, the sender is no longer checked until Read sets
                            // its bit again.
                            SetBit(ref this.activeMask, index, false);
                        }
                    }
                }
                else
                {
                    // A dirty sender counts as active without calling Contains.
                    active = true;
                }
            }
            this.ticking = false;
            return active;
        }

        /// <summary>
        /// Writes a header line with the context and its id, then passes the caller's depth to
        /// every sender's Dump.
        /// </summary>
        public void Describe(int depth, System.Text.StringBuilder builder)
        {
            builder.Append(this.context.ToString());
            builder.Append(" id=");
            builder.Append(this.context.EntityId);
            builder.AppendLine();
            for (int index = 0; index < this.records.count; index++)
            {
                this.records[index].Dump(depth, builder);
            }
        }

        /// <summary>
        /// Does the same as Describe with a fixed depth of 2 and writes the result to the console.
        /// </summary>
        public void Print()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(this.context.ToString());
            builder.Append(" id=");
            builder.Append(this.context.EntityId);
            builder.AppendLine();
            for (int index = 0; index < this.records.count; index++)
            {
                this.records[index].Dump(2, builder);
            }
            System.Console.WriteLine(builder);
        }
    }
}

namespace Statistics
{
    /// <summary>
    /// Can be applied only to fields. It carries a field's type, getter and setter delegates,
    /// priority and sender as private state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class SyncFieldAttribute : Attribute
    {
        private Type fieldType;

        private Func<object> getter;

        private Action<object> setter;

        private Callbacks.Priority priority;

        private Profiles.Sender sender;
    }
}
