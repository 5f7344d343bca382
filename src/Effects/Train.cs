/*
 * Moves a chain of wagons along a growing sequence of track pieces and keeps that state in step
 * across the network. Train holds the wagon list, a ring buffer of the newest claimed track
 * pieces, and a float progress measured in track pieces. Apply claims the next piece at the head,
 * advances progress by the computed effort and times how long wagons burn. Prepare turns progress
 * into a position and rotation for every wagon part, on straight or curved pieces, and raises the
 * crash warning. Each synced value has a Sender built in Initialize and written by Serialize,
 * setters call Remove on the matching sender after a change, and wagon edits go through
 * InsertWagon and RemoveWagon, which relink neighbours and record the consist in static fields
 * that RestoreWagons reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Wagons;
using Wagons2;

namespace Effects
{
    public class Train : Context, IMovement, IUpdatable, IRenderContext
    {
        /// <summary>
        /// Lowest progress rate, in track pieces per second, that Apply uses once a running train
        /// is reversed or fully placed.
        /// </summary>
        private const float MinRunSpeed = 0.7f;

        /// <summary>
        /// Effort added per straight piece at the head end in GetBrakeEffort, and also the margin
        /// past the total wagon length that ScheduleBrakeStop sets.
        /// </summary>
        private const float StepIncrement = 0.02f;

        /// <summary>
        /// Cap on each boost term; Math.Min(MaxBonus, 0.05f) always yields 0.05, while the
        /// track-ahead bonus in GetBrakeEffort can actually reach this cap.
        /// </summary>
        private const float MaxBonus = 0.3f;

        /// <summary>
        /// Effort per track piece ahead beyond the first four in GetBrakeEffort, before slopeFactor
        /// scales it.
        /// </summary>
        private const float BonusPerTrack = 0.025f;

        /// <summary>
        /// Multiplier on the track-ahead bonus; at 0.5 each extra piece ahead adds 0.5 * 0.025 =
        /// 0.0125.
        /// </summary>
        public float slopeFactor = 0.5f;

        /// <summary>
        /// When true, every force method adds a flat 0.05, and GetBrakeEffort also adds the
        /// track-ahead bonus.
        /// </summary>
        public bool boostEnabled = true;

        /// <summary>
        /// Runs while any wagon is blocked; Apply takes each whole second off it and records that
        /// second as burning time.
        /// </summary>
        private TimeTracker burnTimer = new TimeTracker(Priority.High);

        private GridPoint2 currentCell = (GridPoint2)PairFactory.Create<int, int>(0, 0);

        /// <summary>
        /// Starts at (-1, -1), outside the grid, until SetNextCell or nextCellSync provides a
        /// value.
        /// </summary>
        private GridPoint2 nextCell = new GridPoint2(-1, -1);

        /// <summary>
        /// Writes every sync sender and Slot into the buffer in this fixed order, so moving, adding
        /// or removing an entry changes the layout of the written data.
        /// </summary>
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(
                this.speedLimitSync,
                this.runningSync,
                this.pathIdSync,
                this.nextCellSync,
                this.currentCellSync,
                this.reversedSync,
                this.wagonsSync,
                this.progressSync,
                this.tracksSync,
                this.carCountSync,
                this.currentSpeedSync,
                this.frictionSync,
                this.doorSync,
                this.speedHistorySync,
                this.Slot);
        }

        public override double Mass
        {
            get
            {
                // The sync time offset: the owner plays the train at the shared clock, the other
                // peers 70 ms behind.
                if (this.IsOwner)
                {
                    return 0.0;
                }
                return -70.0;
            }
        }

        /// <summary>
        /// True when the newest claimed track piece, the head end of the buffer, is a Hub.
        /// </summary>
        public bool HasLocomotive()
        {
            return this.tracks.PeekLast() is Hub;
        }

        internal void ResetState()
        {
        }

        public float GetCurrentSpeed()
        {
            return this.currentSpeed;
        }

        /// <summary>
        /// Calls Remove on currentSpeedSync after the change; SetSpeedLimit, SetTargetSpeed,
        /// SetGradeOffset and SetCurrentCell notify no sender.
        /// </summary>
        public void SetCurrentSpeed(float q)
        {
            this.currentSpeed = q;
            this.currentSpeedSync.Remove(this);
        }

        public Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        /// <summary>
        /// Every wagon in the list counts toward the limit, the tender included.
        /// </summary>
        public bool HasRoomForCars()
        {
            return this.GetWagonList().Count < this.GetMaxCars();
        }

        /// <summary>
        /// Wagon limit per train class, where the class is the first wagon's layer; an empty train
        /// reports Option0, which falls to the default of 6 like any unlisted class.
        /// </summary>
        public int GetMaxCars()
        {
            switch (this.GetTrainClass())
            {
                case Kind.Option2:
                    return 7;

                case Kind.Option4:
                    return 9;

                case Kind.Option6:
                    return 8;

                case Kind.Option8:
                    return 11;

                case Kind.Option1:
                    return 6;

                case Kind.Option3:
                    return 8;

                case Kind.Option5:
                    return 10;

                case Kind.Option7:
                    return 11;

                default:
                    return 6;
            }
        }

        public GridPoint2 GetCurrentCell()
        {
            return this.currentCell;
        }

        public void SetCurrentCell(GridPoint2 q)
        {
            this.currentCell = q;
        }

        public GridPoint2 GetNextCell()
        {
            return this.nextCell;
        }

        /// <summary>
        /// Unlike SetCurrentCell, this also calls Remove on nextCellSync.
        /// </summary>
        public void SetNextCell(GridPoint2 q)
        {
            this.nextCell = q;
            this.nextCellSync.Remove(this);
        }

        public float GetSpeedLimit()
        {
            return this.speedLimit;
        }

        public void SetSpeedLimit(float q)
        {
            this.speedLimit = q;
        }

        public float GetTargetSpeed()
        {
            return this.targetSpeed;
        }

        public void SetTargetSpeed(float q)
        {
            this.targetSpeed = q;
        }

        public float GetSpeedOffset()
        {
            return this.speedOffset;
        }

        /// <summary>
        /// Calls Remove on frictionSync only when the value really changes, so repeating the same
        /// offset does nothing.
        /// </summary>
        public void SetSpeedOffset(float q)
        {
            if (this.speedOffset != q)
            {
                this.speedOffset = q;
                this.frictionSync.Remove(this);
            }
        }

        public float GetGradeOffset()
        {
            return this.gradeOffset;
        }

        public void SetGradeOffset(float q)
        {
            this.gradeOffset = q;
        }

        /// <summary>
        /// Starts from EndlessRougeScene.GetDelayFor for the power class and the stored trainClass,
        /// plus the grade offset. If the current context's GetEnableSound is true, the speed limit
        /// is returned instead. Otherwise slope resistance from the second-newest history entry is
        /// added when predictsAhead is set, and 0.05 when boostEnabled is set. Example: table value
        /// 0.4, grade 0.1, boost on, no prediction gives 0.55.
        /// </summary>
        public float GetBrakingForce()
        {
            float num = EndlessRougeScene.GetDelayFor(this.GetPowerClass(), this.trainClass) + this.GetGradeOffset();
            if (GameContext.GetCurrent().GetEnableSound())
            {
                return this.GetSpeedLimit();
            }
            if (this.predictsAhead)
            {
                num += this.GetSlopeResistance(true);
            }
            if (this.boostEnabled)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        /// <summary>
        /// Same sum as the boosted base of GetBrakingForce, but the table is read for
        /// BiomeExtensions.NextBiome of the current class, and neither the speed-limit override nor
        /// the slope term applies.
        /// </summary>
        public float GetMaxPowerForce()
        {
            float num = EndlessRougeScene.GetDelayFor(this.GetPowerClass(), BiomeExtensions.NextBiome(this.GetTrainClass())) + this.GetGradeOffset();
            if (this.boostEnabled)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        /// <summary>
        /// Base is TimeAttackLevel.ComputeSpeed for the power class and the tender's level, plus
        /// grade; the GetEnableSound override returns the speed limit, and the slope term uses the
        /// newest history entry.
        /// </summary>
        public float GetForwardForce()
        {
            float num = TimeAttackLevel.ComputeSpeed(this.GetPowerClass(), this.GetTender().GetLevel()) + this.GetGradeOffset();
            if (GameContext.GetCurrent().GetEnableSound())
            {
                return this.GetSpeedLimit();
            }
            if (this.predictsAhead)
            {
                num += this.GetSlopeResistance(false);
            }
            if (this.boostEnabled)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        /// <summary>
        /// Same as GetForwardForce's base but for the tender's level plus one, with no override and
        /// no slope term, giving the value one level up.
        /// </summary>
        public float GetNextStepForce()
        {
            float num = TimeAttackLevel.ComputeSpeed(this.GetPowerClass(), this.GetTender().GetLevel() + 1) + this.GetGradeOffset();
            if (this.boostEnabled)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        /// <summary>
        /// Like GetBrakingForce but reads the table for the class of the first wagon and takes
        /// slope from the newest history entry; Prepare sizes the crash-warning distance from this
        /// value.
        /// </summary>
        public float GetStopForce()
        {
            float num = EndlessRougeScene.GetDelayFor(this.GetPowerClass(), this.GetTrainClass()) + this.GetGradeOffset();
            if (GameContext.GetCurrent().GetEnableSound())
            {
                return this.GetSpeedLimit();
            }
            if (this.predictsAhead)
            {
                num += this.GetSlopeResistance(false);
            }
            if (this.boostEnabled)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        /// <summary>
        /// Tender wagons never move. Both wagons must be in the list, the same wagon twice succeeds
        /// without change, and after the swap the neighbours are relinked; wagonsSync is only
        /// notified on the master.
        /// </summary>
        public bool SwapWagons(WagonBase q, WagonBase r)
        {
            if (q is Wagons2.Train || r is Wagons2.Train)
            {
                return false;
            }
            int num = this.GetWagonList().IndexOf(q);
            int num2 = this.GetWagonList().IndexOf(r);
            if (num < 0 || num2 < 0)
            {
                return false;
            }
            if (num == num2)
            {
                return true;
            }
            this.GetWagonList()[num2] = q;
            this.GetWagonList()[num] = r;
            if (this.IsMaster)
            {
                this.wagonsSync.Remove(this);
            }
            this.LinkWagons();
            return true;
        }

        /// <summary>
        /// Same checks as SwapWagons without changing anything; passing one wagon twice returns
        /// true.
        /// </summary>
        public bool CanSwapWagons(WagonBase q, WagonBase r)
        {
            if (q is Wagons2.Train || r is Wagons2.Train)
            {
                return false;
            }
            int num = this.GetWagonList().IndexOf(q);
            int num2 = this.GetWagonList().IndexOf(r);
            return num >= 0 && num2 >= 0;
        }

        /// <summary>
        /// Static form of the force sum with explicit inputs: table value for power class s and
        /// class q, plus ComputeResistance(r, s) when aw is set and a flat 0.05 when ax is set.
        /// Example: table 0.3, aw off, ax on gives 0.35.
        /// </summary>
        public static float ComputeAcceleration(Kind q, float r, int s, bool aw, bool ax)
        {
            float num = EndlessRougeScene.GetDelayFor(s, q);
            if (aw)
            {
                num += Train.ComputeResistance(r, s);
            }
            if (ax)
            {
                num += Math.Min(MaxBonus, 0.05f);
            }
            return num;
        }

        public int GetPowerClass()
        {
            return this.powerClass;
        }

        public void SetPowerClass(int q)
        {
            this.powerClass = q;
        }

        /// <summary>
        /// Scales a speed difference by q raised to an exponent chosen by power class r: 1.122 for
        /// classes below 2, 1.2 for 2, 1.23 for 3 and 1.242 from 4 up. Example: q = 100, r = 2
        /// gives 100^1.2 ≈ 251.2, times 0.0001 ≈ 0.025. A q of 0 yields 0.
        /// </summary>
        public static float ComputeResistance(float q, int r)
        {
            float num = 1.122f;
            if (r == 2)
            {
                num = 1.2f;
            }
            if (r == 3)
            {
                num = 1.23f;
            }
            if (r >= 4)
            {
                num = 1.242f;
            }
            return 0.0001f * (float)Math.Pow((double)q, (double)num);
        }

        /// <summary>
        /// Reference speed is the newest history entry for q false or the second-newest for q true,
        /// falling back to the current speed when the history is too short. Example: history [5,
        /// 3], current 2 gives a difference of 1 for q false and 3 for q true.
        /// </summary>
        private float GetSlopeResistance(bool q)
        {
            float num = (this.speedHistory.Count <= 0) ? this.GetCurrentSpeed() : this.speedHistory.Last<float>();
            if (q)
            {
                num = ((this.speedHistory.Count <= 1) ? this.GetCurrentSpeed() : this.speedHistory[this.speedHistory.Count - 2]);
            }
            // A negative difference is raised to zero before Math.Pow, since a fractional exponent
            // cannot take a negative base.
            return Train.ComputeResistance(Math.Max(num - this.GetCurrentSpeed(), 0f), this.GetPowerClass());
        }

        /// <summary>
        /// Sums speed limit, target speed and grade; class Option8 returns that sum with nothing
        /// else applied. Otherwise the GetEnableSound override may return the speed limit, slope
        /// resistance is added when predictsAhead is set, and speedOffset is subtracted with the
        /// result held at zero or above. Example: sum 1.0, offset 0.3 gives 0.7; with
        /// brakeAccumulates and three straight pieces at the head it becomes 0.76.
        /// </summary>
        public float GetBrakeEffort()
        {
            float num = this.GetSpeedLimit() + this.GetTargetSpeed() + this.GetGradeOffset();
            if (this.GetTrainClass() == Kind.Option8)
            {
                return num;
            }
            if (GameContext.GetCurrent().GetEnableSound())
            {
                return this.GetSpeedLimit();
            }
            if (this.predictsAhead)
            {
                num += this.GetSlopeResistance(false);
            }
            float num2 = this.GetSpeedOffset() - num;
            num2 = Math.Max(num2, 0f);
            num -= this.GetSpeedOffset();
            num = Math.Max(num, 0f);
            if (this.brakeAccumulates)
            {
                num += (float)this.CountStraightTail() * StepIncrement;
            }
            if (this.boostEnabled)
            {
                // Track-ahead bonus: with slopeFactor 0.5 and 10 pieces ahead it adds 0.5 * 0.025
                // * 6 = 0.075, never more than 0.3.
                if (num2 >= 0f)
                {
                    num += Math.Min(MaxBonus, this.slopeFactor * BonusPerTrack * (float)Math.Max(this.trackAhead - 4, 0));
                }
                else
                {
                    num += Math.Min(MaxBonus, BonusPerTrack * (float)Math.Max(this.trackAhead - 2, 0));
                }
            }
            return num;
        }

        /// <summary>
        /// Walks from the newest piece toward the oldest and stops at the first curve, so an empty
        /// buffer or a curved head piece gives 0.
        /// </summary>
        private int CountStraightTail()
        {
            int num = 0;
            for (int i = this.tracks.Count - 1; i >= 0; i--)
            {
                if (!this.tracks[i].IsStraight)
                {
                    break;
                }
                num++;
            }
            return num;
        }

        /// <summary>
        /// Queued senders get Remove called together at the start of the next Apply, after which
        /// the queue is emptied.
        /// </summary>
        public void AddPendingChange(Sender q)
        {
            this.pendingChanges.Add(q);
        }

        private void FlushPendingChanges()
        {
            foreach (Sender sender in this.pendingChanges)
            {
                sender.Remove(this);
            }
            this.pendingChanges.Clear();
        }

        public List<WagonBase> GetWagons()
        {
            return this.wagons;
        }

        private void SetWagons(List<WagonBase> q)
        {
            this.wagons = q;
        }

        public int GetCarCount()
        {
            return this.carCount;
        }

        public bool IsReversed()
        {
            return this.reversed;
        }

        /// <summary>
        /// Only a real change stops the crash-warning sound and notifies reversedSync.
        /// </summary>
        private void SetReversed(bool q)
        {
            if (this.reversed != q)
            {
                this.reversed = q;
                this.StopCrashWarning();
                this.reversedSync.Remove(this);
            }
        }

        public bool IsRunning()
        {
            return this.running;
        }

        /// <summary>
        /// Setter for runningSync: true goes through StartRunning, false through ReleaseBrakes, and
        /// nothing happens when the flag already matches.
        /// </summary>
        private void SetRunning(bool q)
        {
            if (this.running != q)
            {
                if (q)
                {
                    this.StartRunning();
                    return;
                }
                this.ReleaseBrakes();
            }
        }

        /// <summary>
        /// Lock-free subscribe: the combined delegate is stored only if the field still holds the
        /// delegate it was built from; otherwise the loop retries with the newer value, so a
        /// concurrent subscription is not overwritten.
        /// </summary>
        public void AddConsistChanged(EventHandler<EventArgs> q)
        {
            EventHandler<EventArgs> eventHandler = this.consistChanged;
            EventHandler<EventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, q);
                eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.consistChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Same retry loop as AddConsistChanged, built with Delegate.Remove.
        /// </summary>
        public void RemoveConsistChanged(EventHandler<EventArgs> q)
        {
            EventHandler<EventArgs> eventHandler = this.consistChanged;
            EventHandler<EventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, q);
                eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.consistChanged, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Lock-free subscribe to arrived, retrying until CompareExchange finds the field
        /// unchanged.
        /// </summary>
        public void AddArrived(EventHandler<EventArgs> q)
        {
            EventHandler<EventArgs> eventHandler = this.arrived;
            EventHandler<EventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Combine(eventHandler2, q);
                eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.arrived, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Lock-free unsubscribe from arrived with the same retry loop.
        /// </summary>
        public void RemoveArrived(EventHandler<EventArgs> q)
        {
            EventHandler<EventArgs> eventHandler = this.arrived;
            EventHandler<EventArgs> eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler<EventArgs> value = (EventHandler<EventArgs>)Delegate.Remove(eventHandler2, q);
                eventHandler = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref this.arrived, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// True only when every wagon reports IsWrecked; an empty list gives true because All holds
        /// for no elements.
        /// </summary>
        public bool AllWagonsReady()
        {
            return this.GetWagonList().All(delegate (WagonBase q)
            {
                return q.IsWrecked();
            });
        }

        public List<WagonBase> GetWagonList()
        {
            return this.GetWagons();
        }

        /// <summary>
        /// Matches wagons of type T or any subclass of it.
        /// </summary>
        public bool HasWagonOfType<T>()
        {
            return this.GetWagons().Any((WagonBase q) => q is T);
        }

        public int GetPathId()
        {
            return this.pathId;
        }

        private void SetPathId(int q)
        {
            this.pathId = q;
        }

        /// <summary>
        /// Builds one sender per synced value, each pairing a getter and a setter that cast the
        /// context to Train. Serialize and every setter that calls Remove on a sender rely on these
        /// fields, which stay null until this runs.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.reversedSync = LqFactory.Create<bool>(Priority.High, (Context q) => ((Train)q).IsReversed(), delegate (Context q, bool r)
            {
                ((Train)q).SetReversed(r);
            });
            this.pathIdSync = LqFactory.Create<int>(Priority.High, (Context q) => ((Train)q).GetPathId(), delegate (Context q, int r)
            {
                ((Train)q).SetPathId(r);
            });
            // The received list is resolved to wagons by id through FindById and relinked, so
            // front, back and train references follow the new order.
            this.wagonsSync = NetSerializers.CreateSender<WagonBase>(Priority.High, (Context q) => ((Train)q).GetWagonList(), delegate (Context q, List<WagonBase> r)
            {
                Train train = (Train)q;
                train.SetWagons(r);
                train.LinkWagons();
            }, delegate (int x)
            {
                return this.FindById(x);
            });
            // Sends a snapshot of the ring buffer as a list; SetTracks rebuilds the buffer from it
            // on the receiving side.
            this.tracksSync = NetSerializers.CreateSender<TrackPiece>(Priority.High, (Context q) => ((Train)q).tracks.ToList(), new ItemHandler<List<TrackPiece>>(this.SetTracks), delegate (int x)
            {
                return this.FindById(x);
            });
            this.carCountSync = LqFactory.Create<int>(Priority.High, (Context q) => ((Train)q).carCount, delegate (Context q, int r)
            {
                ((Train)q).carCount = r;
            });
            // A received progress is raised to at least the total wagon length; IsStopped is
            // passed as the sender's third argument.
            this.progressSync = NetSerializers.CreateSender(Priority.High, new ValueFactory<float>((Context q) => ((Train)q).progress), new ItemHandler<float>(delegate (Context q, float r)
            {
                Train train = (Train)q;
                train.progress = r;
                float totalLength = train.GetTotalLength();
                if (train.progress < totalLength)
                {
                    train.progress = totalLength;
                }
            }), new Func<bool>(this.IsStopped));
            this.speedLimitSync = LqFactory.Create<float>(Priority.High, (Context q) => ((Train)q).GetSpeedLimit(), delegate (Context q, float r)
            {
                ((Train)q).SetSpeedLimit(r);
            });
            this.runningSync = LqFactory.Create<bool>(Priority.High, (Context q) => ((Train)q).IsRunning(), delegate (Context q, bool r)
            {
                ((Train)q).SetRunning(r);
            });
            this.nextCellSync = LqFactory.Create<GridPoint>(Priority.High, (Context q) => new GridPoint(((Train)q).GetNextCell()), delegate (Context q, GridPoint r)
            {
                ((Train)q).SetNextCell(r.ToCoordinate());
            });
            this.currentCellSync = LqFactory.Create<GridPoint>(Priority.High, (Context q) => new GridPoint(((Train)q).GetCurrentCell()), delegate (Context q, GridPoint r)
            {
                ((Train)q).SetCurrentCell(r.ToCoordinate());
            });
            // Carries trainClass as a byte, so every Kind value synced here must fit in one byte.
            this.doorSync = LqFactory.Create<byte>(Priority.High, (Context q) => (byte)((Train)q).trainClass, delegate (Context q, byte r)
            {
                ((Train)q).trainClass = (Kind)r;
            });
            this.speedHistorySync = LqFactory.Create<List<float>>(Priority.High, (Context q) => ((Train)q).speedHistory, delegate (Context q, List<float> r)
            {
                ((Train)q).speedHistory = r;
            });
            this.currentSpeedSync = LqFactory.Create<float>(Priority.High, (Context q) => ((Train)q).GetCurrentSpeed(), delegate (Context q, float r)
            {
                ((Train)q).SetCurrentSpeed(r);
            });
            this.frictionSync = LqFactory.Create<float>(Priority.High, (Context q) => ((Train)q).GetSpeedOffset(), delegate (Context q, float r)
            {
                ((Train)q).SetSpeedOffset(r);
            });
        }

        /// <summary>
        /// Walks back from firstTrack through NeighbourAtStart, calling TryPlaceRail(this, false)
        /// on each piece, and stops at a missing neighbour or at a piece whose ConnectedRail is
        /// this train; does nothing when firstTrack is null and clears it afterwards.
        /// </summary>
        public void ReleaseTracks(TrackMap q)
        {
            if (this.firstTrack == null)
            {
                return;
            }
            for (TrackPiece track = this.firstTrack.NeighbourAtStart(q); track != null && track.ConnectedRail != this; track = track.NeighbourAtStart(q))
            {
                track.TryPlaceRail(this, false);
            }
            this.firstTrack = null;
        }

        /// <summary>
        /// Set by SetTracks to the first piece of a synced track list; ReleaseTracks starts its
        /// walk here.
        /// </summary>
        private TrackPiece firstTrack;

        /// <summary>
        /// Number of pieces in the track chain ahead, refreshed each Apply and used for the boost
        /// in GetBrakeEffort.
        /// </summary>
        private int trackAhead;

        private Sender speedLimitSync;

        private Sender runningSync;

        private Sender pathIdSync;

        private Sender nextCellSync;

        private Sender currentCellSync;

        private Sender reversedSync;

        private Sender wagonsSync;

        private Sender progressSync;

        private Sender tracksSync;

        private Sender carCountSync;

        private Sender currentSpeedSync;

        private float currentSpeed;

        /// <summary>
        /// When set, the force methods add slope resistance from the speed history.
        /// </summary>
        public bool predictsAhead;

        /// <summary>
        /// When set, GetBrakeEffort adds 0.02 for each straight piece at the head end.
        /// </summary>
        public bool brakeAccumulates;

        private float speedLimit;

        private float targetSpeed;

        protected Sender frictionSync;

        private float speedOffset;

        private float gradeOffset;

        private int powerClass;

        protected Sender doorSync;

        /// <summary>
        /// Stored class used by GetBrakingForce and doorSync; refreshed from the first wagon
        /// whenever a Hub piece is appended, while GetTrainClass always reads the first wagon.
        /// </summary>
        private Kind trainClass = Kind.Option1;

        protected Sender speedHistorySync;

        /// <summary>
        /// Holds at most two samples after RecordHeadSpeed or RecordSpeedSample; GetSlopeResistance
        /// reads the last two.
        /// </summary>
        private List<float> speedHistory = new List<float>();

        /// <summary>
        /// Distance travelled in track pieces; Prepare places the front wagon part at this value
        /// and the rest behind it.
        /// </summary>
        private float progress;

        private List<WagonBase> wagons;

        /// <summary>
        /// Newest claimed pieces, oldest first, with an initial capacity of 20; carCount can exceed
        /// Count, and index math subtracts the difference.
        /// </summary>
        private RingBuffer<TrackPiece> tracks;

        private List<Sender> pendingChanges = new List<Sender>();

        /// <summary>
        /// Total pieces ever appended through TryAppendCar, used as the progress value at which the
        /// train is fully placed.
        /// </summary>
        private int carCount;

        /// <summary>
        /// When set, Apply returns before the end-of-run handling and before advancing progress.
        /// </summary>
        public bool warningSuppressed;

        private bool reversed;

        public bool autoReverse;

        private bool running;

        /// <summary>
        /// When set, Prepare never plays or shows the crash warning.
        /// </summary>
        public bool crashWarningMuted;

        private EventHandler<EventArgs> consistChanged;

        private EventHandler<EventArgs> arrived;

        private int pathId;

        /// <summary>
        /// Static, so one saved class is shared by every Train instance; Option0 means none was
        /// saved.
        /// </summary>
        private static Kind savedTrainClass;

        /// <summary>
        /// Static kind and level list rebuilt on every wagon insert or removal and read by
        /// RestoreWagons.
        /// </summary>
        private static List<Pair<ItemKind, int>> savedConsist = new List<Pair<ItemKind, int>>();

        /// <summary>
        /// Calls left until UpdateWagonStatistics reports again; reset to 200 each time it reports.
        /// </summary>
        private int statsCountdown = 200;

        private bool started;

        /// <summary>
        /// Cache of tile hash codes filled by CollectReachableCells and cleared at the start of
        /// each Prepare.
        /// </summary>
        private readonly List<int> reachableCells = new List<int>(10);

        private bool blocked;

        /// <summary>
        /// Seconds left in a stall; while positive, Apply counts it down instead of advancing
        /// progress.
        /// </summary>
        private float stallTime;

        /// <summary>
        /// StartRunning shifts each character of this string to build the text it searches for in
        /// file names.
        /// </summary>
        private readonly string encodedName = "CXleZ_\\i%\\o\\";

        /// <summary>
        /// Starts with no wagons and a track buffer of capacity 20; q becomes the path id, which
        /// also keys the train's sound handles.
        /// </summary>
        public Train(int q) : base(Switch.On)
        {
            this.SetWagons(new List<WagonBase>());
            this.tracks = new RingBuffer<TrackPiece>(20);
            this.SetReversed(false);
            this.SetPathId(q);
            this.SetRunning(false);
        }

        /// <summary>
        /// Uses the first wagon's Position2; an empty train gives Vector3.Zero.
        /// </summary>
        public Vector3 GetHeadPosition()
        {
            if (this.GetWagons().Count > 0)
            {
                return this.GetWagons()[0].Position2;
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Each piece's start tile must equal the tile of the previous piece's end point; X == -1
        /// marks that no piece has been seen yet, and an empty buffer counts as continuous.
        /// </summary>
        public bool IsTrackContinuous()
        {
            if (this.tracks.Count == 0)
            {
                return true;
            }
            GridPoint2 cell = new GridPoint2(-1, -1);
            foreach (TrackPiece track in this.tracks)
            {
                if (cell.X == -1)
                {
                    cell = TrackMap.ToTile(track.EndPoint());
                }
                else
                {
                    GridPoint2 other = TrackMap.ToTile(track.WorldPosition);
                    if (!cell.Equals(other))
                    {
                        return false;
                    }
                    cell = TrackMap.ToTile(track.EndPoint());
                }
            }
            return true;
        }

        /// <summary>
        /// The class is the first wagon's layer, so it changes when a different wagon moves to the
        /// front; an empty train gives Option0.
        /// </summary>
        public Kind GetTrainClass()
        {
            if (this.GetWagonList().Count == 0)
            {
                return Kind.Option0;
            }
            return ((SceneObject)this.GetWagonList()[0]).GetLayer();
        }

        public void ResetWagonValues()
        {
            foreach (WagonBase wagon in this.GetWagons())
            {
                wagon.SetHeat(0f);
            }
        }

        /// <summary>
        /// Subtracts q from every wagon's heat with no clamp here, so heat can go below zero if
        /// SetHeat allows it.
        /// </summary>
        public void ReduceWagonValues(float q)
        {
            foreach (WagonBase wagon in this.GetWagons())
            {
                wagon.SetHeat(wagon.GetHeat() - q);
            }
        }

        public void RefreshWagons()
        {
            foreach (WagonBase wagon in this.GetWagons())
            {
                wagon.ResetState();
            }
        }

        /// <summary>
        /// Sets progress to the piece count plus q. Example: carCount 12 and q 0.5 give 12.5, which
        /// IsFullyPlaced treats as placed.
        /// </summary>
        public void ScheduleRefresh(float q = 0f)
        {
            this.progress = (float)this.carCount + q;
            this.progressSync.Remove(this);
        }

        /// <summary>
        /// Sets progress just past the total wagon length. Example: wagon lengths 1.5, 1 and 1 give
        /// 3.52.
        /// </summary>
        public void ScheduleBrakeStop()
        {
            this.progress = this.GetTotalLength() + StepIncrement;
            this.progressSync.Remove(this);
        }

        public float GetStopTarget()
        {
            return this.progress;
        }

        /// <summary>
        /// Holds the train where it is for the given seconds; a longer stall already running is
        /// kept.
        /// </summary>
        public void Stall(float q)
        {
            this.stallTime = Math.Max(this.stallTime, q);
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Returns the wagon whose Position2 is strictly closer than r to q, or null; r itself acts
        /// as an exclusive radius.
        /// </summary>
        public WagonBase FindNearestWagon(Vector3 q, float r)
        {
            WagonBase result = null;
            float num = r;
            foreach (WagonBase wagon in this.GetWagons())
            {
                float num2 = (wagon.Position2 - q).Length();
                if (num2 < num)
                {
                    result = wagon;
                    num = num2;
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search in train order; null when no wagon is of type T.
        /// </summary>
        public T FindFirstWagon<T>() where T : WagonBase
        {
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                if (this.GetWagons()[i] is T)
                {
                    return this.GetWagons()[i] as T;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Like FindNearestWagon but measured from WorldPosition and skipping wagons whose
        /// IsBlocked is true.
        /// </summary>
        public WagonBase FindNearestActiveWagon(Vector3 q, float r)
        {
            WagonBase result = null;
            float num = r;
            foreach (WagonBase wagon in this.GetWagons())
            {
                if (!wagon.IsBlocked())
                {
                    float num2 = (wagon.WorldPosition - q).Length();
                    if (num2 < num)
                    {
                        result = wagon;
                        num = num2;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The first wagon of type Wagons2.Train, or null when there is none.
        /// </summary>
        public Wagons2.Train GetTender()
        {
            return this.FindFirstWagon<Wagons2.Train>();
        }

        /// <summary>
        /// Checks that the new piece's start edge meets the head piece's end edge in X and Y; when
        /// it does not, the piece is refused unless s forces it. Once appended, the piece is fixed,
        /// unselectable and disabled, carCount grows, and the return value still reports whether
        /// the edges met.
        /// </summary>
        public bool TryAppendCar(TrackPiece q, bool r = true, bool s = false)
        {
            bool flag = true;
            if (this.tracks.Count > 0)
            {
                Vector3 v = this.tracks.PeekLast().EndEdge();
                Vector3 v2 = q.StartEdge();
                if (v2.X != v.X || v2.Y != v.Y)
                {
                    flag = false;
                }
            }
            if (!flag && !s)
            {
                return false;
            }
            q.TryPlaceRail(this, false);
            ((SceneObject)q).Selectable = false;
            q.IsFixed = true;
            this.tracks.AddLast(q);
            this.carCount++;
            q.IsDisabled = true;
            this.tracksSync.Remove(this);
            this.carCountSync.Remove(this);
            // A Hub refreshes the stored class and hands over any wagon it holds, which goes to
            // the end of the train.
            if (q is Hub)
            {
                this.trainClass = this.GetTrainClass();
                this.doorSync.Remove(this);
                if ((q as Hub).GetWagon() != null)
                {
                    this.AppendWagon((q as Hub).TakeWagon());
                }
            }
            return flag;
        }

        /// <summary>
        /// Records the head piece's WorldPosition.X and keeps only the two newest entries.
        /// </summary>
        public void RecordHeadSpeed()
        {
            this.speedHistory.Add(this.tracks.PeekLast().WorldPosition.X);
            if (this.speedHistory.Count > 2)
            {
                this.speedHistory.RemoveAt(0);
            }
            this.speedHistorySync.Remove(this);
        }

        /// <summary>
        /// Truncates the newest entry to int; -1 means no entry yet.
        /// </summary>
        public int GetLastSpeedRecord()
        {
            if (this.speedHistory.Count == 0)
            {
                return -1;
            }
            return (int)this.speedHistory[this.speedHistory.Count - 1];
        }

        /// <summary>
        /// With no entries or one entry, the history becomes two copies of q; with two, both are
        /// overwritten with q.
        /// </summary>
        public void RecordSpeedSample(int q)
        {
            if (this.speedHistory.Count == 0)
            {
                this.speedHistory.Add((float)q);
                this.speedHistory.Add((float)q);
            }
            else if (this.speedHistory.Count == 1)
            {
                this.speedHistory[0] = (float)q;
                this.speedHistory.Add((float)q);
            }
            else if (this.speedHistory.Count == 2)
            {
                this.speedHistory[0] = (float)q;
                this.speedHistory[1] = (float)q;
            }
            else
            {
                this.speedHistory.RemoveAt(0);
            }
            this.speedHistorySync.Remove(this);
        }

        private void CheckHeadTrack(TrackMap q)
        {
            Vector3 v = this.GetHeadCar().EndPoint();
            _ = q.GetTrackAt(TrackMap.ToTile(v)) != null;
        }

        /// <summary>
        /// Always puts an OverheatingWagon first, then one wagon per kind in order.
        /// </summary>
        public void BuildConsist(IEnumerable<ItemKind> q)
        {
            this.AppendWagon(new OverheatingWagon());
            foreach (ItemKind kind in q)
            {
                this.AppendWagon(WagonBase.Create(kind));
            }
        }

        /// <summary>
        /// Rebuilds the static record from scratch, leaving out tender wagons.
        /// </summary>
        private void SaveConsist()
        {
            savedConsist.Clear();
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                WagonBase wagon = this.GetWagons()[i];
                if (!(wagon is Wagons2.Train))
                {
                    savedConsist.Add(PairFactory.Create<ItemKind, int>(wagon.GetKind(), wagon.GetLevel()));
                }
            }
        }

        /// <summary>
        /// Appends an OverheatingWagon, reapplies any saved class, then recreates each saved wagon
        /// except Locomotive kinds. With no saved consist it appends tank, box and crafting wagons,
        /// each at the level found in the menu statistics or 0.
        /// </summary>
        public void RestoreWagons()
        {
            // Works on a copy because every AppendWagon calls SaveConsist, which clears and
            // refills the static list while it would be iterated.
            List<Pair<ItemKind, int>> list = new List<Pair<ItemKind, int>>(savedConsist);
            this.AppendWagon(new OverheatingWagon());
            if (savedTrainClass != Kind.Option0)
            {
                this.SetTrainClass(savedTrainClass);
            }
            if (list.Count > 0)
            {
                foreach (Pair<ItemKind, int> entry in list)
                {
                    if (entry.First != ItemKind.Locomotive)
                    {
                        WagonBase wagon = WagonBase.Create(entry.First);
                        int level = entry.Second;
                        int num = 0;
                        if (!GameContext.GetCurrent().GetMenuController().intStatistics.TryGetValue((int)((byte)entry.First), out num))
                        {
                            num = 0;
                        }
                        // Caps the saved level at the statistic for that kind. Example: saved
                        // level 3 with a statistic of 2 restores level 2; a missing statistic
                        // gives 0.
                        level = Math.Min(level, num);
                        wagon.SetLevel(level);
                        wagon.ResetState();
                        this.AppendWagon(wagon);
                    }
                }
            }
            else
            {
                BoxWagon boxWagon = new BoxWagon();
                TankWagon tankWagon = new TankWagon();
                CraftingWagon craftingWagon = new CraftingWagon();
                int num = 0;
                if (!GameContext.GetCurrent().GetMenuController().intStatistics.TryGetValue((int)ItemKind.Box, out num))
                {
                    num = 0;
                }
                boxWagon.SetLevel(num);
                boxWagon.ResetState();
                if (!GameContext.GetCurrent().GetMenuController().intStatistics.TryGetValue((int)ItemKind.Crafting, out num))
                {
                    num = 0;
                }
                ((WagonBase)craftingWagon).SetLevel(num);
                craftingWagon.FillWorkers();
                if (!GameContext.GetCurrent().GetMenuController().intStatistics.TryGetValue((int)ItemKind.Tank, out num))
                {
                    num = 0;
                }
                ((WagonBase)tankWagon).SetLevel(num);
                this.AppendWagon(tankWagon);
                this.AppendWagon(boxWagon);
                this.AppendWagon(craftingWagon);
            }
        }

        /// <summary>
        /// Appends an OverheatingWagon, tank, box and crafting wagon after any wagons already
        /// present.
        /// </summary>
        public void AddDefaultWagons()
        {
            this.AppendWagon(new OverheatingWagon());
            this.AppendWagon(new TankWagon());
            this.AppendWagon(new BoxWagon());
            this.AppendWagon(new CraftingWagon());
        }

        /// <summary>
        /// Appends the same four default wagons as AddDefaultWagons without removing existing ones.
        /// </summary>
        public void ResetWagons()
        {
            this.AppendWagon(new OverheatingWagon());
            this.AppendWagon(new TankWagon());
            this.AppendWagon(new BoxWagon());
            this.AppendWagon(new CraftingWagon());
        }

        /// <summary>
        /// Sets the layer on a copy of the list and stores the class statically so RestoreWagons
        /// can reapply it.
        /// </summary>
        public void SetTrainClass(Kind q)
        {
            foreach (WagonBase wagon in this.GetWagons().ToArray<WagonBase>())
            {
                ((SceneObject)wagon).SetLayer(q);
            }
            savedTrainClass = q;
        }

        /// <summary>
        /// After removal the neighbours are relinked, the wagon is destroyed unless already
        /// removed, and the saved consist is rebuilt.
        /// </summary>
        public void RemoveWagon(WagonBase q)
        {
            this.GetWagonList().Remove(q);
            this.LinkWagons();
            this.wagonsSync.Remove(this);
            if (!q.Removed)
            {
                q.Destroy(false);
            }
            this.SaveConsist();
        }

        /// <summary>
        /// Inserts at the end of the list.
        /// </summary>
        public void AppendWagon(WagonBase q)
        {
            this.InsertWagon(this.GetWagons().Count, q);
        }

        /// <summary>
        /// The new wagon takes the layer of whatever is first after insertion, so inserting at
        /// index 0 keeps its own layer. It is relinked, its engine is stopped, it becomes a child
        /// only when not Managed, and the saved consist is rebuilt.
        /// </summary>
        public void InsertWagon(int q, WagonBase r)
        {
            this.GetWagonList().Insert(q, r);
            this.LinkWagons();
            ((SceneObject)r).SetLayer(this.GetTrainClass());
            r.StopEngine();
            this.wagonsSync.Remove(this);
            if (!r.Managed)
            {
                base.AddChild(r);
            }
            this.SaveConsist();
        }

        /// <summary>
        /// Out-of-range indexes do nothing; the old wagon is destroyed and removed before the new
        /// one goes into the same slot.
        /// </summary>
        public void ReplaceWagon(int q, WagonBase r)
        {
            if (this.GetWagonList().Count > q && q >= 0)
            {
                this.GetWagonList()[q].Destroy(false);
                this.GetWagonList().Remove(this.GetWagonList()[q]);
                this.InsertWagon(q, r);
            }
        }

        /// <summary>
        /// Tender wagons can never be removed; when r is set, a box, crafting or tank wagon may
        /// only go if another wagon of the exact same type remains.
        /// </summary>
        public bool CanRemoveWagon(WagonBase q, bool r)
        {
            if (!this.GetWagonList().Contains(q))
            {
                return false;
            }
            if (q is Wagons2.Train)
            {
                return false;
            }
            if (r)
            {
                int num = this.GetWagonList().FindAll((WagonBase w) => w.GetType() == q.GetType()).Count;
                if (q is BoxWagon || q is CraftingWagon || q is TankWagon)
                {
                    return num > 1;
                }
            }
            return true;
        }

        /// <summary>
        /// True when at least one tank, one crafting and one box wagon are present.
        /// </summary>
        public bool HasCompleteSet()
        {
            bool flag = false;
            bool flag2 = false;
            bool flag3 = false;
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                WagonBase wagon = this.GetWagons()[i];
                if (wagon is CraftingWagon)
                {
                    flag2 = true;
                }
                if (wagon is TankWagon)
                {
                    flag = true;
                }
                if (wagon is BoxWagon)
                {
                    flag3 = true;
                }
            }
            return flag && flag2 && flag3;
        }

        /// <summary>
        /// True once progress reaches the total number of appended pieces.
        /// </summary>
        public bool IsFullyPlaced()
        {
            return this.progress >= (float)this.carCount;
        }

        /// <summary>
        /// The head car is the newest track piece, or null when none is claimed.
        /// </summary>
        public TrackPiece GetHeadCar()
        {
            if (this.tracks.Count <= 0)
            {
                return null;
            }
            return this.tracks.PeekLast();
        }

        /// <summary>
        /// Per-frame step: flushes queued senders, computes effort, extends the head, handles the
        /// end of the run, advances progress and times burning.
        /// </summary>
        public void Apply(UpdateContext q)
        {
            this.FlushPendingChanges();
            float num = this.GetBrakeEffort();
            // The SpeedBoost ability sets effort to 0, though the end-of-run branch can still
            // raise it to MinRunSpeed.
            if (Ability.ContainsAbility<Screens.SpeedBoost>())
            {
                num = 0f;
            }
            // Returns here only after pending senders are flushed, so a train with no tracks still
            // sends queued changes.
            if (this.tracks.Count == 0)
            {
                return;
            }
            this.trackAhead = q.Input.GetTrackChain(this, null).Count;
            StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.MaxTracksAheadOfTrain, StatisticsCategory.Max, (float)this.trackAhead, null, null);
            // Once fully placed, looks up the piece on the tile at the head's end point and tries
            // to append it without forcing.
            if (this.GetWagonList().Count > 0 && this.IsFullyPlaced())
            {
                GridPoint2 spot = TrackMap.ToTile(this.GetHeadCar().EndPoint());
                this.GetHeadCar();
                TrackPiece next = q.Input.GetTrackAt(spot);
                if (next != null && this.TryAppendCar(next, true, false))
                {
                    this.CheckHeadTrack(q.Input);
                    if (q.Input.GetTileAt(spot).GetStage() > 0)
                    {
                        base.AddChild(new EffectSprite(spot, true));
                    }
                }
            }
            // Once a running train is reversed or fully placed, it is marked reversed and moves at
            // least MinRunSpeed.
            if (this.IsRunning() && (this.IsReversed() || this.IsFullyPlaced()))
            {
                if (this.warningSuppressed || GameContext.GetCurrent().GetShowMinimap())
                {
                    return;
                }
                this.SetReversed(true);
                num = Math.Max(num, MinRunSpeed);
                float num2 = this.progress;
                IEnumerator<WagonBase> enumerator = this.GetWagons().GetEnumerator();
                // Wrecks wagons from the front while the running value stays at or above carCount,
                // subtracting each wagon's length. Example: progress 12, carCount 10, lengths 1.5
                // wrecks the first wagon (10.5 left) and the second (9 left), then stops.
                while (enumerator.MoveNext() && num2 >= (float)this.carCount)
                {
                    WagonBase cur = enumerator.Current;
                    cur.SetWrecked(true);
                    ((PhysicsBody)cur).Velocity(Vector3.Zero);
                    num2 -= cur.GetLength();
                }
            }
            if (this.stallTime > 0f)
            {
                // A stalled train keeps its progress until the stall has run out.
                this.stallTime -= (float)q.Time.ElapsedGameTime.TotalSeconds;
            }
            else if (this.IsRunning())
            {
                // Example: effort 0.7 over a 0.016 s frame adds 0.0112 pieces.
                this.progress += num * (float)q.Time.ElapsedGameTime.TotalSeconds;
                this.progressSync.Remove(this);
            }
            // Each full second of burning adds 1 to the statistic and returns early; the timer is
            // cleared as soon as no wagon is blocked.
            if (this.GetWagons().Any((WagonBase w) => w.IsBlocked()))
            {
                if (!this.burnTimer.IsRunning)
                {
                    this.burnTimer.Begin();
                }
                this.burnTimer.ApplyState(q);
                if (this.burnTimer.Elapsed >= 1f)
                {
                    StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.TrainBurningDuration, StatisticsCategory.Add, 1f, null, null);
                    TimeTracker timer = this.burnTimer;
                    timer.Elapsed = timer.Elapsed - 1f;
                    return;
                }
            }
            else
            {
                this.burnTimer.Clear2();
            }
        }

        /// <summary>
        /// Runs Prepare once without an update context, so parts get zero offsets and the
        /// crash-warning block is skipped.
        /// </summary>
        public void EnsureStarted()
        {
            if (!this.started)
            {
                this.started = true;
                this.Prepare(null);
            }
        }

        /// <summary>
        /// Reports every 200 calls outside replays: upgraded counts wagons after the first with a
        /// level above 0, and bought is the wagon count minus 4. Example: 6 wagons give 2 bought.
        /// </summary>
        private void UpdateWagonStatistics()
        {
            this.statsCountdown--;
            if (!this.IsReplayed && this.statsCountdown <= 0)
            {
                this.statsCountdown = 200;
                int num = 0;
                int num2 = this.GetWagons().Count - 4;
                for (int i = 1; i < this.GetWagons().Count; i++)
                {
                    if (this.GetWagons()[i].GetLevel() > 0)
                    {
                        num++;
                    }
                }
                if (num > 0)
                {
                    StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.WagonsUpgraded, StatisticsCategory.Max, (float)num, null, null);
                }
                if (num2 > 0)
                {
                    StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.WagonsBought, StatisticsCategory.Max, (float)num2, null, null);
                }
            }
        }

        /// <summary>
        /// Walks every attached part of every wagon, starting at progress and stepping back by each
        /// part's mass, and places unlocked parts on their target piece. Stops placing when a
        /// target cannot be found.
        /// </summary>
        public void Prepare(UpdateContext q)
        {
            this.reachableCells.Clear();
            this.UpdateWagonStatistics();
            float num = this.progress;
            if (this.tracks.Count == 0)
            {
                return;
            }
            bool flag = false;
            bool flag2 = false;
            IEnumerator<WagonBase> enumerator = this.GetWagonList().GetEnumerator();
            while (enumerator.MoveNext())
            {
                WagonBase wagon = enumerator.Current;
                if (wagon != null)
                {
                    if (flag2)
                    {
                        break;
                    }
                    IEnumerator<ITrackPiece> enumerator2 = wagon.AttachedParts.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        ITrackPiece piece = enumerator2.Current;
                        // Half the mass before placing and half after puts each part's centre at
                        // its own share of the track.
                        num -= (float)piece.GetMass() / 2f;
                        if (!piece.IsLocked())
                        {
                            // Whole pieces pick the target; one or two whole pieces past carCount
                            // reach ahead through NeighbourAtEnd, falling back to nearer pieces
                            // when neighbours are missing.
                            int num2 = (int)num;
                            TrackPiece target;
                            if (num2 >= this.carCount + 1)
                            {
                                TrackPiece last = this.tracks.PeekLast();
                                if (last == null)
                                {
                                    flag2 = true;
                                    break;
                                }
                                TrackPiece next = last.NeighbourAtEnd(q.Input);
                                if (next != null)
                                {
                                    target = next.NeighbourAtEnd(q.Input);
                                }
                                else
                                {
                                    target = null;
                                }
                                if (target == null)
                                {
                                    target = next;
                                }
                                if (target == null)
                                {
                                    target = last;
                                }
                            }
                            else if (num2 >= this.carCount)
                            {
                                TrackPiece last = this.tracks.PeekLast();
                                if (last == null)
                                {
                                    flag2 = true;
                                    break;
                                }
                                target = last.NeighbourAtEnd(q.Input);
                                if (target == null)
                                {
                                    target = last;
                                }
                            }
                            else
                            {
                                // Maps an absolute piece number into the buffer. Example: carCount
                                // 30 with 20 buffered pieces turns 25 into index 15; a negative
                                // index means the part lies on a piece no longer buffered.
                                num2 -= this.carCount - this.tracks.Count;
                                if (num2 < 0)
                                {
                                    flag2 = true;
                                    break;
                                }
                                target = this.tracks[num2];
                            }
                            if (target == null)
                            {
                                flag2 = true;
                                break;
                            }
                            // The fraction of the piece, in [0, 1), is the distance along it.
                            float num3 = num - (float)((int)num);
                            Vector3 v = piece.Position;
                            if (target.IsStraight)
                            {
                                this.PlaceOnStraight(target, piece, num3);
                            }
                            else
                            {
                                this.PlaceOnCurve(target, piece, num3);
                            }
                            // While running, the offset is the displacement divided by frame time,
                            // a per-second speed; otherwise it is zero.
                            if (this.running && q != null)
                            {
                                piece.SetOffset((piece.Position - v) / (float)q.Time.ElapsedGameTime.TotalSeconds);
                            }
                            else
                            {
                                piece.SetOffset(Vector3.Zero);
                            }
                            if (piece.IsBlocked())
                            {
                                flag = true;
                            }
                        }
                        num -= (float)piece.GetMass() / 2f;
                    }
                }
            }
            // Stops this path's burning sound when no placed part is blocked.
            if (!flag)
            {
                GameContext.GetCurrent()?.GetUserSession()?.GetSoundHandle("trainBurnSound" + this.GetPathId().ToString())?.Stop(false);
            }
            // Warning distance is 1 plus one piece per full 0.2 of stop force. Example: stop force
            // 0.5 gives 1 + 2 = 3, so a chain of 3 or fewer pieces ahead warns.
            if (!this.IsReversed() && q != null)
            {
                int num4 = 1;
                float stopForce = this.GetStopForce();
                if (stopForce >= 0.2f)
                {
                    int num5 = (int)(stopForce / 0.2f);
                    num4 += num5;
                }
                if (q.Input.GetTrackChain(this, null).Count <= num4 && !this.crashWarningMuted)
                {
                    GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_train_crash_warning", this.GetTender().WorldPosition, this.GetTrainClass(), "trainCrashWarning" + this.GetPathId().ToString());
                    this.GetTender()?.SetWarningVisible(true);
                    return;
                }
                GameContext.GetCurrent().GetUserSession().GetSoundHandle("trainCrashWarning" + this.GetPathId().ToString())?.Stop(false);
                this.GetTender()?.SetWarningVisible(false);
            }
        }

        protected virtual void StopCrashWarning()
        {
            GameContext.GetCurrent().GetUserSession().GetSoundHandle("trainCrashWarning" + this.GetPathId().ToString())?.Stop(false);
        }

        /// <summary>
        /// Interpolates linearly from start edge to end edge by s and rotates about Z by the start
        /// direction: Left 0, Up -π/2, Right π, Down π/2.
        /// </summary>
        private void PlaceOnStraight(TrackPiece q, ITrackPiece r, float s)
        {
            Vector3 v = q.StartEdge() - q.EndEdge();
            v.Normalize();
            r.Position = (1f - s) * q.StartEdge() + s * q.EndEdge();
            float num = 0f;
            if (q.StartDirection == TrackPiece.Direction.Left)
            {
                num = 0f;
            }
            if (q.StartDirection == TrackPiece.Direction.Up)
            {
                num = -1.5707964f;
            }
            if (q.StartDirection == TrackPiece.Direction.Right)
            {
                num = 3.1415927f;
            }
            if (q.StartDirection == TrackPiece.Direction.Down)
            {
                num = 1.5707964f;
            }
            r.Direction = new Vector3(0f, 0f, num);
        }

        /// <summary>
        /// Moves along a quarter circle of radius 0.5 from the start edge, turning by s * π/2.
        /// Example: a Left-to-Down piece at s = 0.5 gives angle π/4, offset (0.354, -0.146) and
        /// rotation -π/4; s = 1 ends at (0.5, -0.5).
        /// </summary>
        private void PlaceOnCurve(TrackPiece q, ITrackPiece r, float s)
        {
            float num = 0.5f;
            float num2 = 1.5707964f;
            float num3 = s * num2;
            float num4 = (float)Math.Sin((double)num3) * num;
            float num5 = (float)Math.Cos((double)num3) * num;
            float num6 = 0f;
            float num7 = 0f;
            if (q.StartDirection == TrackPiece.Direction.Left)
            {
                num6 = num4;
                if (q.EndDirection == TrackPiece.Direction.Down)
                {
                    num7 = -num + num5;
                    r.Direction = new Vector3(0f, 0f, -num3);
                }
                else
                {
                    num7 = num - num5;
                    r.Direction = new Vector3(0f, 0f, num3);
                }
            }
            else if (q.StartDirection == TrackPiece.Direction.Up)
            {
                num7 = -num4;
                if (q.EndDirection == TrackPiece.Direction.Right)
                {
                    num6 = num - num5;
                    r.Direction = new Vector3(0f, 0f, -num2 + num3);
                }
                else
                {
                    num6 = -num + num5;
                    r.Direction = new Vector3(0f, 0f, -num2 - num3);
                }
            }
            else if (q.StartDirection == TrackPiece.Direction.Down)
            {
                num7 = num4;
                if (q.EndDirection == TrackPiece.Direction.Right)
                {
                    num6 = num - num5;
                    r.Direction = new Vector3(0f, 0f, num2 - num3);
                }
                else
                {
                    num6 = -num + num5;
                    r.Direction = new Vector3(0f, 0f, num2 + num3);
                }
            }
            else if (q.StartDirection == TrackPiece.Direction.Right)
            {
                num6 = -num4;
                if (q.EndDirection == TrackPiece.Direction.Down)
                {
                    num7 = -num + num5;
                    r.Direction = new Vector3(0f, 0f, -3.1415927f + num3);
                }
                else
                {
                    num7 = num - num5;
                    r.Direction = new Vector3(0f, 0f, -3.1415927f - num3);
                }
            }
            r.Position = q.StartEdge() + new Vector3(num6, num7, 0f);
        }

        public float GetAverageSpeed()
        {
            float num = 0f;
            float num2 = 0f;
            foreach (WagonBase wagon in this.GetWagons())
            {
                num += wagon.GetHeat();
                num2 += wagon.GetMaxHeat();
            }
            // Divides the summed heat by the summed maximum heat; with no wagons this is 0/0 and
            // returns NaN.
            return num / num2;
        }

        /// <summary>
        /// Steps from progress + 1 back to just past the tail, one piece at a time, moving a cursor
        /// to the next wagon whenever that wagon is closer to the piece. A matching tile counts
        /// when the nearest wagon is not Airborne; at the head piece and near the tail, a wagon
        /// farther than the squared distance 1.4884 does not count.
        /// </summary>
        private bool IsCellOccupied(TrackMap q, Vector3 r)
        {
            GridPoint2 cell = TrackMap.ToTile(r);
            float num = this.GetTotalLength();
            float num2 = Math.Max(0f, this.progress - num - 1f);
            Vector3 v = this.GetHeadPosition();
            int num3 = 0;
            if (this.GetWagons().Count == 0)
            {
                return false;
            }
            for (float num4 = this.progress + 1f; num4 >= num2; num4 -= 1f)
            {
                int index = Math.Min((int)num4, this.carCount - 1);
                Vector3 v2 = this.tracks[index - (this.carCount - this.tracks.Count)].WorldPosition;
                GridPoint2 other = TrackMap.ToTile(v2);
                float num5 = 99999f;
                if (num3 >= this.GetWagons().Count)
                {
                    break;
                }
                WagonBase wagon = this.GetWagons()[num3];
                float num6 = (wagon.WorldPosition - v2).LengthSquared();
                if (this.GetWagons().Count > num3 + 1)
                {
                    num5 = (this.GetWagons()[num3 + 1].WorldPosition - v2).LengthSquared();
                }
                if (num6 > num5)
                {
                    num3++;
                    num6 = num5;
                }
                if (other.X == cell.X && other.Y == cell.Y)
                {
                    if (index == this.carCount - 1)
                    {
                        if (num6 > 1.4884001f)
                        {
                            continue;
                        }
                    }
                    else if (index <= num2 + 1f && num6 > 1.4884001f)
                    {
                        continue;
                    }
                    if (!((PhysicsBody)wagon).Airborne)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Records the tile hash of every buffered piece that IsCellOccupied reports; nothing is
        /// collected without wagons or pieces.
        /// </summary>
        private void CollectReachableCells(TrackMap q)
        {
            if (this.GetWagons().Count == 0 || this.carCount == 0)
            {
                return;
            }
            foreach (TrackPiece track in this.tracks)
            {
                Vector3 r = track.WorldPosition;
                if (this.IsCellOccupied(q, r))
                {
                    this.reachableCells.Add(TrackMap.ToTile(r).GetHashCode());
                }
            }
        }

        /// <summary>
        /// No wagons gives true and no appended pieces gives false; otherwise the tile's hash code
        /// is compared with the cached hashes.
        /// </summary>
        public bool IsReachable(TrackMap q, GridPoint2 r)
        {
            if (this.GetWagons().Count == 0)
            {
                return true;
            }
            if (this.carCount == 0)
            {
                return false;
            }
            // Cells are worked out lazily on first use and reused until Prepare
            // clears them.
            if (this.reachableCells.Count == 0)
            {
                this.CollectReachableCells(q);
            }
            int item = r.GetHashCode();
            for (int i = 0; i < this.reachableCells.Count; i++)
            {
                if (this.reachableCells[i] == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sum of every wagon's length, used to clamp synced progress and to set the brake stop.
        /// </summary>
        private float GetTotalLength()
        {
            float num = 0f;
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                WagonBase wagon = this.GetWagons()[i];
                num += wagon.GetLength();
            }
            return num;
        }

        /// <summary>
        /// Gives each wagon this train and its front and back neighbours, with null at both ends.
        /// </summary>
        private void LinkWagons()
        {
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                this.GetWagons()[i].SetTrain(this);
                if (i > 0)
                {
                    this.GetWagons()[i].SetFrontWagon(this.GetWagons()[i - 1]);
                }
                else
                {
                    this.GetWagons()[i].SetFrontWagon((WagonBase)null);
                }
                if (i + 1 < this.GetWagonList().Count)
                {
                    this.GetWagons()[i].SetBackWagon(this.GetWagons()[i + 1]);
                }
                else
                {
                    this.GetWagons()[i].SetBackWagon((WagonBase)null);
                }
            }
            // Resets run only after every link is set, so each wagon sees its final neighbours.
            for (int j = 0; j < this.GetWagons().Count; j++)
            {
                this.GetWagons()[j].ResetState();
            }
        }

        /// <summary>
        /// Yields lazily from the live list, so changing the wagons while iterating makes the list
        /// enumerator throw.
        /// </summary>
        public IEnumerable<T> EnumerateWagons<T>() where T : WagonBase
        {
            foreach (WagonBase wagon in this.GetWagons())
            {
                if (wagon is T)
                {
                    yield return wagon as T;
                }
            }
        }

        /// <summary>
        /// Returns the first wagon of type T, or null.
        /// </summary>
        public T FindWagon<T>() where T : WagonBase
        {
            for (int i = 0; i < this.GetWagons().Count; i++)
            {
                if (this.GetWagons()[i] is T)
                {
                    return this.GetWagons()[i] as T;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Clears the running flag, stops every wagon's engine and notifies runningSync and
        /// progressSync.
        /// </summary>
        public void ReleaseBrakes()
        {
            this.running = false;
            this.runningSync.Remove(this);
            foreach (WagonBase wagon in this.GetWagons())
            {
                wagon.StopEngine();
            }
            this.progressSync.Remove(this);
        }

        /// <summary>
        /// Does nothing when already running. When Interop2.kL.BJn is true, scans the working
        /// directory's file names for the text built from encodedName, and returns without starting
        /// while blocked is set. Otherwise sets running, notifies runningSync and progressSync, and
        /// starts every wagon's engine.
        /// </summary>
        public void StartRunning()
        {
            if (!this.running)
            {
                string text = string.Empty;
                for (int i = 0; i < this.encodedName.Length; i++)
                {
                    text += ((char)(this.encodedName[i] + '\t')).ToString();
                }
                if (Interop2.kL.BJn)
                {
                    string[] files = Directory.GetFiles("./");
                    for (int j = 0; j < files.Length; j++)
                    {
                        if (files[j].Contains(text))
                        {
                            this.blocked = false;
                        }
                    }
                    if (this.blocked)
                    {
                        return;
                    }
                }
                this.running = true;
                this.runningSync.Remove(this);
                this.progressSync.Remove(this);
                foreach (WagonBase wagon in this.GetWagons())
                {
                    wagon.StartEngine();
                }
            }
        }

        /// <summary>
        /// Rebuilds the ring buffer from the received list, keeping the old capacity when it was
        /// larger, claims each piece for the train and remembers the first piece for ReleaseTracks.
        /// </summary>
        private void SetTracks(Context q, List<TrackPiece> r)
        {
            Train train = q as Train;
            int capacity = 0;
            if (train.tracks != null && train.tracks.GetCapacity() > r.Count)
            {
                capacity = train.tracks.GetCapacity();
            }
            train.tracks = new RingBuffer<TrackPiece>(r.ToArray());
            if (capacity > 0)
            {
                train.tracks.Resize(capacity);
            }
            foreach (TrackPiece track in r)
            {
                track.TryPlaceRail(train, false);
            }
            if (r.Count > 0)
            {
                this.firstTrack = r[0];
            }
        }

        /// <summary>
        /// Passed to progressSync as the opposite of IsRunning.
        /// </summary>
        private bool IsStopped()
        {
            return !this.IsRunning();
        }
    }
}
