/*
 * Keeps one SyncRecord per networked entity id and carries entity creation, state changes and
 * destruction between this side and a binary stream. Local changes arrive through RegisterEntity,
 * UnregisterEntity and each timeline's Changed event, and fill queues that the Write methods
 * drain. The Read methods build or update timelines and queue creates and destroys stamped with
 * stream times. ApplyPendingChanges applies those queues to an EntityManager in a fixed order: due
 * destroys, then due creates, then ticks of active timelines. Removals the manager causes itself
 * are marked so they are not sent back, and removed timelines are flushed later in batches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Statistics;
using Effects;
using Protocols;

namespace Callbacks
{
    public class TimelineManager
    {
        private bool isUpdating;
        private Scripting.EntityCreator entityCreator;
        /// <summary>
        /// One scratch timeline per type id, used only to read past insert data for ids that have
        /// no timeline (see GetIgnoreTimeline).
        /// </summary>
        private Dictionary<ushort, SyncRecord> ignoreTimelines = new Dictionary<ushort, SyncRecord>();
        /// <summary>
        /// When true, the next ApplyPendingChanges does nothing except clear it; it is set whenever
        /// a read or reset has destroyed entities.
        /// </summary>
        private bool skipNextUpdate;
        /// <summary>
        /// Ids whose entity MarkRemoved destroyed. UnregisterEntity consumes an id from this set
        /// instead of queuing that removal for sending.
        /// </summary>
        private HashSet<int> ignoredRemovals = new HashSet<int>();
        /// <summary>
        /// Every id UnregisterEntity has seen, kept until ResetTimelines; it lets ReadInserts treat
        /// inserts for such ids as expected.
        /// </summary>
        private HashSet<int> locallyRemovedIds = new HashSet<int>();
        /// <summary>
        /// Passed to every SyncFactory.Create call; entities built from the stream get IsSimulated
        /// set to its negation.
        /// </summary>
        private bool isPassive;
        /// <summary>
        /// Timelines taken out of use but not yet flushed; ReleasePooledTimelines and
        /// ResetTimelines drain this stack.
        /// </summary>
        private Stack<SyncRecord> releasedTimelines = new Stack<SyncRecord>();
        private const int ReleaseBatchSize = 20;
        private bool verbose = true;
        private Dictionary<int, SyncRecord> timelines = new Dictionary<int, SyncRecord>();
        /// <summary>
        /// Received creates as (entity, time) pairs; ProcessCreates adds each entity to the
        /// EntityManager once its time is reached.
        /// </summary>
        private List<Pair<Scripting.Context, double>> pendingCreates = new List<Pair<Scripting.Context, double>>();
        /// <summary>
        /// Destroys whose time had passed at the previous ProcessDestroys; they are carried out at
        /// the next one.
        /// </summary>
        private List<Pair<int, double>> dueDestroys = new List<Pair<int, double>>();
        /// <summary>
        /// Received destroys as (id, stream time) pairs that are not yet due.
        /// </summary>
        private List<Pair<int, double>> queuedDestroys = new List<Pair<int, double>>();
        /// <summary>
        /// Locally registered entities with their creation time, waiting for the next
        /// WriteCreatesIncremental. createdOrder holds the same entities in registration order,
        /// since dictionary order is unspecified.
        /// </summary>
        private Dictionary<Scripting.Context, double> createdEntities = new Dictionary<Scripting.Context, double>();
        private List<Scripting.Context> createdOrder = new List<Scripting.Context>();
        /// <summary>
        /// Locally removed entities with their removal time. removedOrder holds them in removal
        /// order, and WriteDestroysIncremental sends and clears both.
        /// </summary>
        private Dictionary<Scripting.Context, double> removedEntities = new Dictionary<Scripting.Context, double>();
        private List<Scripting.Context> removedOrder = new List<Scripting.Context>();
        /// <summary>
        /// Timelines whose Changed event reported a change to send; WriteInsertsIncremental drains
        /// this set.
        /// </summary>
        private HashSet<SyncRecord> pendingInserts = new HashSet<SyncRecord>();
        /// <summary>
        /// Timelines ticked by UpdateTimelines. stillActiveTimelines is the empty set swapped in on
        /// each pass to collect the timelines that stay active.
        /// </summary>
        private HashSet<SyncRecord> activeTimelines = new HashSet<SyncRecord>();
        private HashSet<SyncRecord> stillActiveTimelines = new HashSet<SyncRecord>();

        private string FormatTime(double q)
        {
            return q.ToString();
        }

        /// <summary>
        /// Drops queued inserts without writing them, calling Reset on each, as
        /// WriteInsertsIncremental does after a write.
        /// </summary>
        public void ClearPendingInserts()
        {
            using (HashSet<SyncRecord>.Enumerator enumerator = this.pendingInserts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.Reset();
                }
            }
            this.pendingInserts.Clear();
        }

        public string DescribeTimelines(int q = 1)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            List<int> list = new List<int>();
            foreach (int current in this.timelines.Keys)
            {
                list.Add(current);
            }
            // Ids are sorted ascending, so the text for a given set of timelines does not depend
            // on dictionary order; q is passed unchanged to each Describe.
            list.Sort();
            using (List<int>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int current2 = enumerator.Current;
                    SyncRecord timeline = this.timelines[current2];
                    stringBuilder.AppendLine("Timeline " + current2.ToString());
                    timeline.Describe(q, stringBuilder);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// q creates entities and maps types to and from ushort ids; r selects passive mode (see
        /// isPassive). Verbose logging starts off.
        /// </summary>
        public TimelineManager(Scripting.EntityCreator q, bool r)
        {
            this.verbose = false;
            this.verbose = false;
            this.entityCreator = q;
            this.isPassive = r;
        }

        /// <summary>
        /// Ignores non-networked entities and ids that already have a timeline, so registering
        /// twice queues only one create. The timeline's Changed event is wired to QueueInsert, and
        /// the entity is queued with time r for WriteCreatesIncremental.
        /// </summary>
        public void RegisterEntity(Scripting.Context q, double r)
        {
            if (!q.IsNetworked)
            {
                return;
            }
            if (!timelines.ContainsKey(q.EntityId))
            {
                SyncRecord timeline = SyncFactory.Create(q, isPassive);
                timelines[q.EntityId] = timeline;
                timeline.Changed += this.QueueInsert;
                createdEntities.Add(q, r);
                createdOrder.Add(q);
            }
        }

        /// <summary>
        /// Records the id in locallyRemovedIds for every networked entity, then decides whether
        /// this removal must be sent.
        /// </summary>
        public void UnregisterEntity(Scripting.Context q, double r)
        {
            if (!q.IsNetworked)
            {
                return;
            }
            this.locallyRemovedIds.Add(q.EntityId);
            // The id was destroyed by MarkRemoved, so this removal came from the stream or a
            // reset. The mark is consumed once and nothing is queued; the lines below only log.
            if (this.ignoredRemovals.Contains(q.EntityId))
            {
                this.ignoredRemovals.Remove(q.EntityId);
                if (this.verbose)
                {
                    Log.Write("Entity Removed: (ignoring) " + q.GetType().ToString() + " id=" + q.EntityId.ToString() + " at " + this.FormatTime(r), Log.LogLevel.Info);
                }
                if (this.verbose && this.timelines.ContainsKey(q.EntityId))
                {
                    if (this.timelines[q.EntityId].Owner() == q)
                    {
                        Log.Write("..its timeline however still exists", Log.LogLevel.Info);
                        return;
                    }
                    Log.Write("..other entity with same id and new timeline existing: " + q.GetType().ToString(), Log.LogLevel.Info);
                    return;
                }
            }
            else
            {
                // A local removal is queued once per entity with time r. Its timeline stays until
                // WriteDestroysIncremental or CommitIncrementalChanges removes it.
                if (!this.removedEntities.ContainsKey(q))
                {
                    this.removedEntities.Add(q, r);
                    this.removedOrder.Add(q);
                }
                if (this.verbose)
                {
                    Log.Write("Entity Removed: " + q.GetType().ToString() + " id=" + q.EntityId.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                }
            }
        }

        /// <summary>
        /// Runs one update pass at time r against manager q. Destroys go first, so a create that
        /// reuses an id finds the old entity gone. Creates go before ticking, so new entities'
        /// timelines tick in the same pass. After a read that destroyed entities, the whole pass is
        /// skipped once.
        /// </summary>
        public void ApplyPendingChanges(Components.EntityManager q, double r)
        {
            if (this.skipNextUpdate)
            {
                this.skipNextUpdate = false;
            }
            else
            {
                this.isUpdating = true;
                this.ProcessDestroys(r, q);
                this.ProcessCreates(r, q);
                this.UpdateTimelines(r);
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Adds each pending create whose time is at most q and whose id is not marked for removal
        /// in r. Such entries leave the list even when r already holds that id; then only a log
        /// line is written. Other entries stay pending, and their timeline leaves the active set so
        /// it is not ticked before its entity exists. For example, creates at 2.0 and 3.0 with q =
        /// 2.5 add the first and keep the second.
        /// </summary>
        private void ProcessCreates(double q, Components.EntityManager r)
        {
            List<Pair<Scripting.Context, double>> list = new List<Pair<Scripting.Context, double>>();
            for (int i = 0; i < this.pendingCreates.Count; i++)
            {
                // Calls GameApp.TickScreen once every 1000 entries; the other long loops in this
                // class follow the same pattern.
                if ((i + 1) % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                Pair<Scripting.Context, double> item = this.pendingCreates[i];
                if (item.Second <= q && !r.IsMarkedForRemoval(item.First.EntityId))
                {
                    if (!r.Contains(item.First.EntityId))
                    {
                        r.Add(item.First, false);
                        SyncRecord timeline = this.timelines[item.First.EntityId];
                        this.activeTimelines.Add(timeline);
                    }
                    else if (this.verbose)
                    {
                        if (r.IsMarkedForRemoval(item.First.EntityId))
                        {
                            Log.Write("updateCreate: last item with same id not fully deleted yet", Log.LogLevel.Info);
                        }
                        else if (r.GetEntity(item.First.EntityId) == item.First)
                        {
                            Log.Write("updateCreate: same already existring", Log.LogLevel.Info);
                        }
                        else
                        {
                            Log.Write("updateCreate: other existring", Log.LogLevel.Info);
                        }
                    }
                }
                else
                {
                    this.activeTimelines.Remove(this.timelines[item.First.EntityId]);
                    if (item.First is Gameplay.Worker)
                    {
                        Log.Write("Remove char from update since not created yet", Log.LogLevel.Info);
                    }
                    list.Add(item);
                }
            }
            // The list is rebuilt rather than edited in place, and the not-yet-due creates keep
            // their original order.
            this.pendingCreates = list;
        }

        /// <summary>
        /// Ticks each active timeline at time q; a timeline whose Tick returns true stays active
        /// for the next pass. The two sets are swapped and the old one cleared, so no set is
        /// allocated per pass.
        /// </summary>
        private void UpdateTimelines(double q)
        {
            int num = 1;
            foreach (SyncRecord current in this.activeTimelines)
            {
                if (num % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                num++;
                if (current.Tick(q))
                {
                    this.stillActiveTimelines.Add(current);
                }
            }
            HashSet<SyncRecord> hashSet = this.activeTimelines;
            this.activeTimelines = this.stillActiveTimelines;
            this.stillActiveTimelines = hashSet;
            this.stillActiveTimelines.Clear();
        }

        /// <summary>
        /// Destroys run in two stages. First, each id that the previous call moved to dueDestroys
        /// is destroyed: its entity goes through MarkRemoved, its timeline is dropped and any
        /// pending creates for it are discarded. Then queued destroys stamped strictly before q
        /// move to dueDestroys. For example, a destroy read at 5.0 is kept by a pass at 5.0, moved
        /// at 5.5 and carried out at the next pass.
        /// </summary>
        private void ProcessDestroys(double q, Components.EntityManager r)
        {
            foreach (Pair<int, double> current in this.dueDestroys)
            {
                int id = current.First;
                if (r.Contains(id))
                {
                    this.MarkRemoved(r.GetEntity(id));
                }
                if (this.timelines.ContainsKey(id))
                {
                    this.RemoveTimelineById(id);
                }
                // Matches are collected first, because removing from pendingCreates while
                // enumerating it would throw.
                List<Pair<Scripting.Context, double>> list = new List<Pair<Scripting.Context, double>>();
                foreach (Pair<Scripting.Context, double> current2 in this.pendingCreates)
                {
                    if (current2.First.EntityId == id)
                    {
                        list.Add(current2);
                    }
                }
                foreach (Pair<Scripting.Context, double> current3 in list)
                {
                    this.pendingCreates.Remove(current3);
                }
            }
            this.dueDestroys.Clear();
            List<Pair<int, double>> list2 = new List<Pair<int, double>>();
            using (List<Pair<int, double>>.Enumerator enumerator4 = this.queuedDestroys.GetEnumerator())
            {
                while (enumerator4.MoveNext())
                {
                    Pair<int, double> current4 = enumerator4.Current;
                    if (current4.Second < q)
                    {
                        this.dueDestroys.Add(current4);
                    }
                    else
                    {
                        list2.Add(current4);
                    }
                }
            }
            this.queuedDestroys = list2;
        }

        /// <summary>
        /// Reads the layout WriteFullState writes: time, creates, inserts, destroys, all stamped
        /// with that one time.
        /// </summary>
        public void ReadFullState(BinaryReader q)
        {
            double time = q.ReadDouble();
            this.ReadCreates(q, time);
            this.ReadInserts(q, time);
            this.ReadDestroys(q, time);
        }

        /// <summary>
        /// Same as ReadFullState but without the creates section, so it only fits a stream that has
        /// no creates section.
        /// </summary>
        public void ReadIncrementalState(BinaryReader q)
        {
            double time = q.ReadDouble();
            this.ReadInserts(q, time);
            this.ReadDestroys(q, time);
        }

        /// <summary>
        /// Replaces the known set with the stream's full list, in the layout WriteAll writes: time,
        /// entry count, then per entry a presence flag and, when set, id, type id and timeline
        /// data. Pending creates, due destroys, active sets and local send queues are cleared
        /// first; queued destroys are kept. Each named id gets a timeline of the right type plus a
        /// pending create or an update; ids the stream does not name are destroyed at the end.
        /// </summary>
        public void ReadAllEntities(BinaryReader q)
        {
            double time = q.ReadDouble();
            int count = q.ReadInt32();
            // Ids known before the read; those the stream does not name are removed at the end.
            List<int> list = new List<int>(this.timelines.Keys);
            this.pendingCreates.Clear();
            this.dueDestroys.Clear();
            this.activeTimelines.Clear();
            this.stillActiveTimelines.Clear();
            this.pendingInserts.Clear();
            this.createdEntities.Clear();
            this.createdOrder.Clear();
            this.removedEntities.Clear();
            this.removedOrder.Clear();
            for (int i = 0; i < count; i++)
            {
                if ((i + 1) % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                // A false flag marks a slot that WriteAll left for a removed entity; it carries no
                // further data.
                if (q.ReadBoolean())
                {
                    int id = q.ReadInt32();
                    list.Remove(id);
                    Type type;
                    ushort typeId = q.ReadUInt16();
                    // An unknown type throws, because without that type's timeline the entry's
                    // data cannot be read past, and the rest of the stream would be misaligned.
                    if (this.entityCreator.TryGetType(typeId, out type))
                    {
                        SyncRecord timeline;
                        bool create = false;
                        if (this.timelines.TryGetValue(id, out timeline))
                        {
                            // Same id but a different type: the old entity is destroyed and its
                            // timeline dropped, a fresh one is built, and the next update pass is
                            // skipped.
                            if (this.entityCreator.GetId(timeline.Owner().GetType()) != typeId)
                            {
                                if (this.verbose)
                                {
                                    Log.Write("readAll: Entity with same id and wrong type during full update detected id=" + id.ToString() + " at=" + this.FormatTime(time), Log.LogLevel.Info);
                                }
                                this.MarkRemoved(timeline.Owner());
                                this.RemoveTimeline(timeline);
                                create = true;
                                this.skipNextUpdate = true;
                            }
                        }
                        else
                        {
                            create = true;
                        }
                        if (create)
                        {
                            // The new entity reaches the EntityManager only later, when
                            // ProcessCreates reaches its pending create at this stream time.
                            Scripting.Context entity = this.entityCreator.Create(type);
                            entity.EntityId = id;
                            entity.SetRemote(true);
                            entity.IsSimulated = !this.isPassive;
                            Scripting.Context.SetMinimumId(id + 1);
                            if (this.verbose)
                            {
                                Log.Write("readAll: Create entity of type " + entity.GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(time), Log.LogLevel.Info);
                            }
                            timeline = SyncFactory.Create(entity, this.isPassive);
                            timeline.Commit();
                            timeline.Changed += this.QueueInsert;
                            this.timelines[id] = timeline;
                            this.pendingCreates.Add(PairFactory.Create(entity, time));
                        }
                        else
                        {
                            if (this.verbose)
                            {
                                Log.Write("readAll: Update (existing) entity of type " + timeline.Owner().GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(time), Log.LogLevel.Info);
                            }
                            // An existing timeline is activated. Its entity is queued for creation
                            // again only if it is not Managed, and destroys of this id stamped
                            // before this time are cancelled, since the stream still names it.
                            this.activeTimelines.Add(timeline);
                            if (!timeline.Owner().Managed)
                            {
                                this.pendingCreates.Add(PairFactory.Create(timeline.Owner(), time));
                            }
                            this.ClearDestroys(id, time);
                        }
                        // Both branches read the entry's timeline data here, once it is settled
                        // which timeline receives it.
                        timeline.Read(q, time, false);
                    }
                    else
                    {
                        string text = "readAll: type not existing " + typeId.ToString();
                        if (this.verbose)
                        {
                            Log.Write(text, Log.LogLevel.Info);
                        }
                        throw new Exception(text);
                    }
                }
            }
            // Ids still in the list had timelines before the read but were not named; they are
            // destroyed, and the next update pass is skipped.
            foreach (int current in list)
            {
                SyncRecord staleTimeline;
                if (this.timelines.TryGetValue(current, out staleTimeline))
                {
                    this.MarkRemoved(staleTimeline.Owner());
                    this.RemoveTimeline(staleTimeline);
                    this.skipNextUpdate = true;
                }
            }
        }

        /// <summary>
        /// Reads the creates section: a count, then per entry the id, creation time, type id and
        /// timeline data, as WriteCreatesIncremental and WriteAllReplay write them. Timeline data
        /// is read at packet time r, while the entity is queued for creation at its own creation
        /// time. An unknown type throws; otherwise the method returns true.
        /// </summary>
        public bool ReadCreates(BinaryReader q, double r)
        {
            int count = q.ReadInt32();
            if (this.verbose && count > 0)
            {
                Log.Write("ReadCreate: " + count.ToString(), Log.LogLevel.Info);
            }
            for (int i = 0; i < count; i++)
            {
                int id = q.ReadInt32();
                double createdAt = q.ReadDouble();
                Type type;
                ushort typeId = q.ReadUInt16();
                if (this.entityCreator.TryGetType(typeId, out type))
                {
                    SyncRecord timeline;
                    bool create = false;
                    if (this.timelines.TryGetValue(id, out timeline))
                    {
                        // A type mismatch on an existing id is handled as in ReadAllEntities:
                        // destroy, drop, rebuild and skip the next update.
                        if (this.entityCreator.GetId(timeline.Owner().GetType()) != typeId)
                        {
                            if (this.verbose)
                            {
                                Log.Write("readCreate: Entity with same id and wrong type during full update detected", Log.LogLevel.Info);
                            }
                            this.MarkRemoved(timeline.Owner());
                            this.RemoveTimeline(timeline);
                            create = true;
                            this.skipNextUpdate = true;
                        }
                    }
                    else
                    {
                        create = true;
                    }
                    if (create)
                    {
                        Scripting.Context entity = this.entityCreator.Create(type);
                        entity.SetRemote(true);
                        entity.EntityId = id;
                        entity.IsSimulated = !this.isPassive;
                        Scripting.Context.SetMinimumId(id + 1);
                        if (this.verbose)
                        {
                            Log.Write("readCreate: Create entity of type " + entity.GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(createdAt), Log.LogLevel.Info);
                        }
                        timeline = SyncFactory.Create(entity, this.isPassive);
                        timeline.Commit();
                        timeline.Changed += this.QueueInsert;
                        this.timelines[id] = timeline;
                        timeline.Read(q, r, false);
                        this.pendingCreates.Add(PairFactory.Create(entity, createdAt));
                    }
                    else
                    {
                        if (this.verbose)
                        {
                            Log.Write("readCreate: Create (-> Update existing) entity of type " + timeline.Owner().GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(createdAt), Log.LogLevel.Info);
                        }
                        // Same id and type: the data updates the existing timeline, which is
                        // reactivated, and earlier destroys of this id are cancelled; no new
                        // create is queued.
                        timeline.Read(q, r, false);
                        this.activeTimelines.Add(timeline);
                        this.ClearDestroys(id, r);
                    }
                }
                else
                {
                    string text = "readAll: type not existing " + typeId.ToString();
                    Log.Write(text, Log.LogLevel.Error);
                    throw new Exception(text);
                }
            }
            return true;
        }

        /// <summary>
        /// Each id is queued with packet time r. ProcessDestroys carries it out one pass after the
        /// first pass whose time exceeds r. Timelines are read here only for logging.
        /// </summary>
        public void ReadDestroys(BinaryReader q, double r)
        {
            int count = q.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int id = q.ReadInt32();
                this.queuedDestroys.Add(PairFactory.Create(id, r));
                if (this.verbose)
                {
                    if (this.timelines.ContainsKey(id))
                    {
                        Log.Write("ReadDestroy: " + this.timelines[id].Owner().GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                    }
                    else
                    {
                        Log.Write("ReadDestroy: id=" + id.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the inserts section: a count, then per entry the type id, entity id and timeline
        /// data, as WriteInsertsIncremental writes it. For each known id, its timeline reads the
        /// data at r and is activated. Returns r unchanged.
        /// </summary>
        public double ReadInserts(BinaryReader q, double r)
        {
            int count = q.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ushort typeId = q.ReadUInt16();
                int id = q.ReadInt32();
                SyncRecord timeline;
                if (this.timelines.TryGetValue(id, out timeline))
                {
                    if (this.verbose)
                    {
                        Log.Write("ReadInsert: " + this.timelines[id].Owner().GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                    }
                    timeline.Read(q, r, false);
                    this.activeTimelines.Add(timeline);
                }
                else
                {
                    // Data for an unknown id is still consumed through a scratch timeline of the
                    // sent type, which keeps the stream aligned for the next entry. The two cases
                    // below differ only in their logging.
                    this.SkipInsert(q, typeId);
                    if (this.locallyRemovedIds.Contains(id))
                    {
                        if (this.verbose)
                        {
                            Log.Write("readInsert: ignore, since entity was removed locally already", Log.LogLevel.Info);
                        }
                    }
                    else
                    {
                        string text = "readInsert: Entity missing";
                        if (this.verbose)
                        {
                            Log.Write(text, Log.LogLevel.Error);
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Flushes up to 20 × q released timelines from the top of the stack, e.g. 40 for q = 2.
        /// For q ≤ 0 the counter starts at or below zero, never reaches zero, and the whole stack
        /// is flushed.
        /// </summary>
        public void ReleasePooledTimelines(int q = 1)
        {
            int num = 20 * q;
            while (this.releasedTimelines.Count > 0)
            {
                this.releasedTimelines.Pop().Flush();
                num--;
                if (num == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Drops the local send queues without writing them. Created entities' timelines are Reset
        /// as a write would do, removed entities' timelines are removed, and every queue is
        /// cleared. RemoveTimeline prunes createdOrder, so each id left there still has a timeline.
        /// </summary>
        public void CommitIncrementalChanges()
        {
            foreach (Scripting.Context current in this.createdOrder)
            {
                int id = current.EntityId;
                this.timelines[id].Reset();
            }
            foreach (Scripting.Context current2 in this.removedOrder)
            {
                this.RemoveTimelineById(current2.EntityId);
            }
            this.createdEntities.Clear();
            this.createdOrder.Clear();
            this.pendingInserts.Clear();
            this.removedEntities.Clear();
            this.removedOrder.Clear();
        }

        /// <summary>
        /// Writes one time, then the three incremental sections in the order ReadFullState reads
        /// them. Each section clears its own queue, so a second call writes empty sections.
        /// </summary>
        public void WriteFullState(System.IO.BinaryWriter q, double r)
        {
            q.Write(r);
            this.WriteCreatesIncremental(q, r);
            this.WriteInsertsIncremental(q, r);
            this.WriteDestroysIncremental(q, r);
        }

        /// <summary>
        /// Writes every live timeline as a creates section stamped with time s, then two zero
        /// counts for empty inserts and destroys sections, so the result can be read with
        /// ReadFullState.
        /// </summary>
        public void WriteAllReplay(Components.EntityManager q, BinaryWriter r, double s)
        {
            r.Write(s);
            // The count leaves out removed entities that still have a timeline, so it matches the
            // number of entries written below.
            int count = this.timelines.Count;
            using (Dictionary<Scripting.Context, double>.Enumerator enumerator = this.removedEntities.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Scripting.Context, double> current = enumerator.Current;
                    Scripting.Context key = current.Key;
                    if (this.timelines.ContainsKey(key.EntityId))
                    {
                        count--;
                    }
                }
            }
            r.Write(count);
            int num = 1;
            foreach (KeyValuePair<int, SyncRecord> current2 in this.timelines)
            {
                if (num % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                num++;
                Scripting.Context entity = current2.Value.Owner();
                if (this.verbose)
                {
                    Log.Write("WriteAllReplay: Entity Create " + entity.GetType().ToString() + " id=" + entity.EntityId.ToString() + " at " + this.FormatTime(s), Log.LogLevel.Info);
                }
                if (!this.removedEntities.ContainsKey(entity))
                {
                    int id = entity.EntityId;
                    r.Write(id);
                    r.Write(s);
                    r.Write(this.entityCreator.GetId(entity.GetType()));
                    current2.Value.Write(r, s, false);
                }
            }
            r.Write(0);
            r.Write(0);
        }

        /// <summary>
        /// Writes time s, the total timeline count, a zero, then one slot per timeline and a final
        /// zero. A live entity's slot is its timeline Id followed by its data; a removed entity's
        /// slot is a single false, so the count covers every timeline.
        /// </summary>
        public void WriteReplayPadded(Components.EntityManager q, BinaryWriter r, double s)
        {
            r.Write(s);
            r.Write(this.timelines.Count);
            r.Write(0);
            int num = 1;
            foreach (KeyValuePair<int, SyncRecord> current in this.timelines)
            {
                if (num % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                num++;
                Scripting.Context entity = current.Value.Owner();
                if (this.verbose)
                {
                    Log.Write("WriteAllReplayBloat: Entity Create " + entity.GetType().ToString() + " id=" + entity.EntityId.ToString() + " at " + this.FormatTime(s), Log.LogLevel.Info);
                }
                if (!this.removedEntities.ContainsKey(entity))
                {
                    int id = entity.EntityId;
                    SyncRecord timeline = this.timelines[id];
                    r.Write(timeline.Id());
                    timeline.Write(r, s, false);
                }
                else
                {
                    if (this.verbose)
                    {
                        Log.Write("--- not writing since deleted", Log.LogLevel.Info);
                    }
                    r.Write(false);
                }
            }
            r.Write(0);
        }

        /// <summary>
        /// Writer for ReadAllEntities: time s, total timeline count, then per timeline either a
        /// true flag with id, type id and data, or a lone false for an entity queued as removed.
        /// Nothing is cleared or reset.
        /// </summary>
        public void WriteAll(Components.EntityManager q, BinaryWriter r, double s)
        {
            r.Write(s);
            r.Write(this.timelines.Count);
            int num = 1;
            foreach (KeyValuePair<int, SyncRecord> current in this.timelines)
            {
                if (num % 1000 == 0)
                {
                    GameApp.TickScreen();
                }
                num++;
                Scripting.Context entity = current.Value.Owner();
                if (this.verbose)
                {
                    Log.Write("writeAll: Entity Create " + entity.GetType().ToString() + " id=" + entity.EntityId.ToString() + " at " + this.FormatTime(s), Log.LogLevel.Info);
                }
                if (!this.removedEntities.ContainsKey(entity))
                {
                    r.Write(true);
                    r.Write(current.Key);
                    r.Write(this.entityCreator.GetId(entity.GetType()));
                    current.Value.Write(r, s, false);
                }
                else
                {
                    if (this.verbose)
                    {
                        Log.Write("--- not writing since deleted", Log.LogLevel.Info);
                    }
                    r.Write(false);
                }
            }
        }

        /// <summary>
        /// Writes the count, then for each created entity in registration order its id, creation
        /// time, type id and timeline data, and Resets each written timeline. Both created queues
        /// are cleared afterwards.
        /// </summary>
        public void WriteCreatesIncremental(System.IO.BinaryWriter q, double r)
        {
            q.Write(this.createdEntities.Count);
            foreach (Scripting.Context item in this.createdOrder)
            {
                int id = item.EntityId;
                if (this.verbose)
                {
                    Log.Write("writeCreateInc: Entity Create " + item.GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(this.createdEntities[item]) + " written at " + r.ToString(), Log.LogLevel.Info);
                }
                if (!this.timelines.ContainsKey(id))
                {
                    Log.Write("writeCreateInc: Error: Entity Create has timeline missing " + item.GetType().ToString() + " id=" + id.ToString() + " at=" + this.FormatTime(this.createdEntities[item]) + " written at " + r.ToString(), Log.LogLevel.Error);
                }
                else
                {
                    q.Write(id);
                    q.Write(this.createdEntities[item]);
                    q.Write(this.entityCreator.GetId(item.GetType()));
                    this.timelines[id].Write(q, r, false);
                    this.timelines[id].Reset();
                }
            }
            this.createdEntities.Clear();
            this.createdOrder.Clear();
        }

        /// <summary>
        /// Writes each removed id in removal order and removes its timeline at once by pushing it
        /// onto the release stack. Removal times are not sent; ReadDestroys stamps ids with the
        /// packet time.
        /// </summary>
        public void WriteDestroysIncremental(System.IO.BinaryWriter q, double r)
        {
            q.Write(this.removedEntities.Count);
            foreach (Scripting.Context current in this.removedOrder)
            {
                q.Write(current.EntityId);
                this.RemoveTimelineById(current.EntityId);
                if (this.verbose)
                {
                    Log.Write("WriteDestroyInc: " + current.GetType().ToString() + " id=" + current.EntityId.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                }
            }
            this.removedEntities.Clear();
            this.removedOrder.Clear();
        }

        /// <summary>
        /// Writes each changed timeline as type id, Id and data, then Resets it. Set order is
        /// unspecified, which is fine for the reader because every entry names its own id.
        /// </summary>
        public void WriteInsertsIncremental(System.IO.BinaryWriter q, double r)
        {
            q.Write(this.pendingInserts.Count);
            foreach (SyncRecord current in this.pendingInserts)
            {
                if (this.verbose)
                {
                    Log.Write("WriteInsertIncremental: " + current.Owner().GetType().ToString() + " id=" + current.Owner().EntityId.ToString() + " at=" + this.FormatTime(r), Log.LogLevel.Info);
                }
                q.Write(this.entityCreator.GetId(current.Owner().GetType()));
                q.Write(current.Id());
                current.Write(q, r, true);
                current.Reset();
            }
            this.pendingInserts.Clear();
        }

        /// <summary>
        /// Handler for each timeline's Changed event. r = true only puts the timeline in the active
        /// set for ticking. r = false queues it for sending unless its entity is already Removed.
        /// The set ignores duplicates, so several changes between writes send one entry.
        /// </summary>
        public void QueueInsert(SyncRecord q, bool r)
        {
            if (r)
            {
                this.activeTimelines.Add(q);
                return;
            }
            if (!q.Owner().Removed)
            {
                this.pendingInserts.Add(q);
            }
        }

        /// <summary>
        /// The id is marked before Destroy, so when UnregisterEntity sees this id it consumes the
        /// mark and does not queue the removal for sending. An entity already Removed is marked but
        /// not destroyed again.
        /// </summary>
        private void MarkRemoved(Scripting.Context q)
        {
            this.ignoredRemovals.Add(q.EntityId);
            if (q.Removed)
            {
                return;
            }
            q.Destroy(true);
        }

        /// <summary>
        /// Does nothing for an id that has no timeline.
        /// </summary>
        private void RemoveTimelineById(int q)
        {
            if (this.timelines.ContainsKey(q))
            {
                SyncRecord timeline = this.timelines[q];
                this.RemoveTimeline(timeline);
            }
        }

        /// <summary>
        /// Detaches a timeline from every queue and from the id map, and defers its Flush by
        /// pushing it onto releasedTimelines. removedEntities is left alone, so a pending local
        /// destroy is still sent. The id map entry is found through the owner's current EntityId.
        /// </summary>
        private void RemoveTimeline(SyncRecord q)
        {
            this.releasedTimelines.Push(q);
            this.pendingInserts.Remove(q);
            this.activeTimelines.Remove(q);
            q.Changed -= this.QueueInsert;
            this.timelines.Remove(q.Owner().EntityId);
            this.createdEntities.Remove(q.Owner());
            this.createdOrder.Remove(q.Owner());
        }

        /// <summary>
        /// Clears all state for a fresh start. Released timelines are flushed, every remaining
        /// entity is unsubscribed and destroyed, every timeline is flushed directly, all queues and
        /// the id map are cleared, and the next update pass is skipped.
        /// </summary>
        public void ResetTimelines()
        {
            Log.Write("StateTimeline.Clear();", Log.LogLevel.Info);
            while (this.releasedTimelines.Count > 0)
            {
                this.releasedTimelines.Pop().Flush();
            }
            // ignoredRemovals is cleared before the loop below, because MarkRemoved refills it
            // with every id it destroys.
            this.ignoredRemovals.Clear();
            foreach (KeyValuePair<int, SyncRecord> current in this.timelines)
            {
                current.Value.Changed -= this.QueueInsert;
                this.MarkRemoved(current.Value.Owner());
            }
            foreach (KeyValuePair<int, SyncRecord> current2 in this.timelines)
            {
                current2.Value.Flush();
            }
            this.pendingCreates.Clear();
            this.dueDestroys.Clear();
            this.activeTimelines.Clear();
            this.stillActiveTimelines.Clear();
            this.pendingInserts.Clear();
            this.createdEntities.Clear();
            this.createdOrder.Clear();
            this.removedEntities.Clear();
            this.removedOrder.Clear();
            this.timelines.Clear();
            this.locallyRemovedIds.Clear();
            this.skipNextUpdate = true;
        }

        /// <summary>
        /// Empties both active sets and Commits every timeline, so nothing ticks until a change or
        /// a read activates a timeline again.
        /// </summary>
        public void RefreshTimelines()
        {
            this.activeTimelines.Clear();
            this.stillActiveTimelines.Clear();
            foreach (KeyValuePair<int, SyncRecord> current in this.timelines)
            {
                current.Value.Commit();
            }
        }

        /// <summary>
        /// Reads an insert's data into the type's scratch timeline at time 0, only to move the
        /// stream past it.
        /// </summary>
        private void SkipInsert(System.IO.BinaryReader q, ushort r)
        {
            this.GetIgnoreTimeline(r).Read(q, 0.0, true);
        }

        /// <summary>
        /// Scratch timelines are built once per type id from a throwaway entity that is never
        /// registered or added to the id map. An unknown type throws.
        /// </summary>
        private SyncRecord GetIgnoreTimeline(ushort q)
        {
            SyncRecord timeline;
            if (!this.ignoreTimelines.TryGetValue(q, out timeline))
            {
                Type type;
                if (!this.entityCreator.TryGetType(q, out type))
                {
                    string text = "getIgnoreEntityTimeline: invalid type";
                    if (this.verbose)
                    {
                        Log.Write(text, Log.LogLevel.Error);
                    }
                    throw new Exception(text);
                }
                timeline = SyncFactory.Create(this.entityCreator.Create(type), this.isPassive);
                this.ignoreTimelines[q] = timeline;
            }
            return timeline;
        }

        /// <summary>
        /// Cancels destroys of id q stamped strictly before r in both queues; a destroy stamped
        /// exactly r survives. For example, with r = 5.0 a destroy at 4.0 is dropped and one at 5.0
        /// is kept.
        /// </summary>
        private void ClearDestroys(int q, double r)
        {
            this.queuedDestroys.RemoveAll(delegate(Pair<int, double> z)
            {
                return z.First == q && z.Second < r;
            });
            this.dueDestroys.RemoveAll(delegate(Pair<int, double> z)
            {
                return z.First == q && z.Second < r;
            });
        }
    }
}
