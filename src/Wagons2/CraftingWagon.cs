/*
 * Runs a train wagon that consumes one Stone and one Wood MaterialBlock per craft and turns them
 * into TrackPiece children, stacked up to a capacity that grows with the boosted level. Attach
 * drives the logic: it advances craftTimer, calls FinishCraft when the timer expires, and then
 * lets TryStartCrafting pull materials from box wagons on the train and create the next
 * in-progress piece in craftedItem. Only a master, non-replayed instance starts crafts. Other
 * instances receive craftedItem through craftedItemSync, whose setter SetCraftedItem restarts
 * their own timer so that Add can animate in step. Outputs() is the shared view of finished pieces
 * used for capacity, picking and animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

// ReSharper disable InconsistentNaming
// ReSharper disable RedundantNameQualifier
namespace Wagons2
{
    internal class CraftingWagon : Gameplay.WagonBase, Statistics.IStatisticsRecorder
    {
        /// <summary>
        /// The timer starts with the current rate, and refreshRequested is set so that the first
        /// Attach tries to start a craft.
        /// </summary>
        public CraftingWagon() : base("Wagon_1", 1.6f, 0.75f, Scripting.Switch.On)
        {
            craftTimer = new Protocols.Countdown(this.ComputeRate(), Callbacks.Priority.High, (Action) null, false);
            this.labelAnchor = new Vector3(0, 0, 0.625f);
            this.refreshRequested = true;
        }

        /// <summary>
        /// Adds craftedItemSync to the base wagon's sync fields. It is created in Initialize, so it
        /// is only populated after that call.
        /// </summary>
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(this.craftedItemSync, this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.PositionXMotion, this.PositionYMotion
              , this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, this.Slot);
        }

        private readonly Vector3 leftOffset = new Vector3(-0.27f, 0, 0.5f);
        private readonly Vector3 rightOffset = new Vector3(0.27f, 0, 0.5f);
        private readonly Vector3 frontOffset = new Vector3(0, 0, 0.6f);
        private readonly Vector3 backOffset = new Vector3(0, 0, 0.6f);
        /// <summary>
        /// Audio tier (1 to 3) of the crafting sound last played. A change forces the shared sound
        /// to be stopped and replayed at the new tier.
        /// </summary>
        private int soundLevel = 1;
        private Profiles.Sender craftedItemSync;
        /// <summary>
        /// Set only through Record and read by CanRecord: true once a non-null target has been
        /// recorded.
        /// </summary>
        private bool hasTarget = false;
        /// <summary>
        /// Flipped on every new crafted item, so at level 2 and above consecutive crafts alternate
        /// between the Craft3A and Craft3B animations.
        /// </summary>
        private bool alternateAnimation = true;
        /// <summary>
        /// Measures the current unbroken stretch of crafting or of stalling, and is cleared
        /// whenever the wagon switches between the two.
        /// </summary>
        private Protocols.TimeTracker activityTracker = new Protocols.TimeTracker(Callbacks.Priority.High);
        /// <summary>
        /// Which state activityTracker is currently timing: true for stalling, false for crafting.
        /// </summary>
        private bool wasIdle = true;
        /// <summary>
        /// Duration of one craft. When it expires, Attach consumes the materials and turns
        /// craftedItem into a finished output.
        /// </summary>
        private Protocols.Countdown craftTimer;
        private const float ItemSpacing = 0.15f;
        /// <summary>
        /// Cached delegate to SelectOutput, built on first use in Outputs() so that later calls
        /// reuse it.
        /// </summary>
        private Func<Scripting.IMovable, Effects.Pair<bool, Game.Terrain.TrackPiece>> outputSelector;
        /// <summary>
        /// Makes the next unblocked Attach call TryStartCrafting. It is set after a craft finishes,
        /// when the wagon stops, and by RequestRefresh.
        /// </summary>
        private bool refreshRequested = false;
        /// <summary>
        /// The TrackPiece being crafted now. SelectOutput excludes it, so it does not count as an
        /// output until FinishCraft clears this field.
        /// </summary>
        private Components.SceneObject craftedItem;

        public override Protocols.ItemKind GetKind() { return Protocols.ItemKind.Crafting; }

        /// <summary>
        /// Finished pieces divided by capacity; for example, 2 outputs at boosted level 1 (capacity
        /// 5) give 0.4.
        /// </summary>
        public float FillRatio()
        {
            return (this.Outputs().Count() / (float) this.MaxOutputs());
        }

        public bool CanRecord(Components.SceneObject target)
        {
            return this.hasTarget;
        }

        public void Record(Components.SceneObject target)
        {
            this.hasTarget = target != null;
        }

        /// <summary>
        /// Capacity uses the boosted level, while the stats panel in GetStats uses the plain level.
        /// </summary>
        private int MaxOutputs()
        {
            return this.CapacityForLevel(this.GetBoostedLevel());
        }

        /// <summary>
        /// Level 0 gives 3 slots, level 1 gives 5 and level 2 gives 7.
        /// </summary>
        private int CapacityForLevel(int level)
        {
            return (level * 2) + 3;
        }

        /// <summary>
        /// Reports how much longer the previous level's craft time was than the current one. At
        /// level 1, boosted 1, the result is 3.2 / 2.0 - 1, shown as "60". At level 2 it is 2.0 /
        /// 0.8 - 1, shown as "150". The constant 2 is passed as the second format argument.
        /// </summary>
        public override string FormatDescription(string format)
        {
            float percent = 100f * (((this.ComputeWeight((this.GetLevel() - 1), (this.GetBoostedLevel() - 1)) / this.ComputeWeight(this.GetLevel(), this.GetBoostedLevel())) - 1f));
            return string.Format(format, percent.ToString("0"), 2);
        }

        /// <summary>
        /// Returns the time left on craftTimer, not a fraction of the whole craft.
        /// </summary>
        internal float GetCraftProgress()
        {
            return this.craftTimer.Remaining;
        }

        /// <summary>
        /// The first row is the base craft time (ComputeWeight(0, 0) = 3.2) and the change at the
        /// current level; at level 1 that change is 2.0 - 3.2 = -1.2. The second row is the base
        /// capacity 3 and the bonus; at level 2 that is "+4".
        /// </summary>
        public override List<Effects.Pair<string, string>> GetStats()
        {
            List<Effects.Pair<string, string>> rows = new
                List<Effects.Pair<string, string>>() {Effects.PairFactory.Create(Protocols.Strings.FormatSeconds(this.ComputeWeight(0, 0)), Protocols.Strings.FormatSeconds(this.ComputeWeight(this.GetLevel(), this.GetLevel()) - this.ComputeWeight(0, 0)))};
            int baseCapacity = this.CapacityForLevel(0);
            rows.Add(Effects.PairFactory.Create((baseCapacity.ToString() ?? ""), "+" + (this.CapacityForLevel(this.GetLevel()) - this.CapacityForLevel(0))));
            rows.Add(Effects.PairFactory.Create("Emoji/Wood", "Emoji/Iron"));
            return rows;
        }

        /// <summary>
        /// Builds a fresh filtered enumerator over Children on every call, yielding each TrackPiece
        /// except the one in progress. Count() and First() therefore always reflect the current
        /// children.
        /// </summary>
        private Scripting.FilterMapExtensions.FilterMapEnumerator<Scripting.IMovable, List<Scripting.IMovable>.Enumerator, Game.Terrain.TrackPiece> Outputs()
        {
            if (this.outputSelector == null)
            {
                this.outputSelector = this.SelectOutput;
            }

            return Scripting.FilterMapExtensions.FilterMap(this.Children.GetEnumerator(), this.outputSelector);
        }

        public void RequestRefresh()
        {
            this.refreshRequested = true;
        }

        /// <summary>
        /// The first finished piece in child order.
        /// </summary>
        public Components.SceneObject NextSlot()
        {
            return this.Outputs().First();
        }

        /// <summary>
        /// Counts held Stone blocks. TryStartCrafting, FinishCraft and GetLinkCount all rely on
        /// this count.
        /// </summary>
        public int CountActive()
        {
            int count = 0;
            foreach (Game.Terrain.MaterialBlock block in this.GetChildren<Game.Terrain.MaterialBlock>())
            {
                if (block.GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Stone)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts held Wood blocks, the counterpart of CountActive.
        /// </summary>
        public int CountIdle()
        {
            int count = 0;
            foreach (Game.Terrain.MaterialBlock block in this.GetChildren<Game.Terrain.MaterialBlock>())
            {
                if (block.GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Wood)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first Wood block in child order, or null. FinishCraft calls it only after
        /// CountIdle has confirmed that one exists.
        /// </summary>
        public Game.Terrain.MaterialBlock FindIdleSlot()
        {
            foreach (var child in this.Children)
            {
                if (child is Game.Terrain.MaterialBlock && (child as Game.Terrain.MaterialBlock).GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Wood)
                {
                    return child as Game.Terrain.MaterialBlock;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first Stone block in child order, or null, with the same precondition from
        /// FinishCraft.
        /// </summary>
        public Game.Terrain.MaterialBlock FindActiveSlot()
        {
            foreach (var child in this.Children)
            {
                if (child is Game.Terrain.MaterialBlock && (child as Game.Terrain.MaterialBlock).GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Stone)
                {
                    return child as Game.Terrain.MaterialBlock;
                }
            }

            return null;
        }

        private Components.SceneObject GetCraftedItem()
        {
            return this.craftedItem;
        }

        /// <summary>
        /// Used both by local code and as the setter of craftedItemSync, so a remote instance
        /// reacts here to the master's changes.
        /// </summary>
        private void SetCraftedItem(Components.SceneObject item)
        {
            // When the item is cleared, non-master or replayed instances stop their timer here.
            // The master stops its own timer in Attach or TryStartCrafting.
            if (item == null)
            {
                if (!this.IsMaster || this.IsReplayed)
                {
                    this.craftTimer.Stop();
                }
            }

            // Setting the same item again is ignored, so the timer, sound and animation toggle
            // change only on a real change.
            if (item != this.craftedItem)
            {
                this.craftedItemSync.Remove(this);
                this.craftedItem = item;
                if (item != null)
                {
                    if (!this.IsMaster || this.IsReplayed)
                    {
                        // A remote instance starts its own countdown when a new item arrives, so
                        // its animation can run in step with the master's craft.
                        this.craftTimer.Restart(this.ComputeRate());
                    }

                    if ((this.GetTrain() != null))
                    {
                        // Sound tier is the level plus 1, clamped to 1..3; level 0 gives 1 and
                        // level 4 gives 3.
                        int level = Math.Max(1, Math.Min(this.GetLevel() + 1, 3));
                        if (this.soundLevel != level)
                        {
                            this.soundLevel = level;
                            // The sound is keyed per train path, so all crafting wagons on one
                            // train share it. Stopping it here makes the code below replay it at
                            // the new tier.
                            this.GetTertiaryService().GetSoundHandle("TrainCrafting" + this.GetTrain().GetPathId())?.Stop(false);
                        }

                        Statistics.SoundHandle sound = this.GetTertiaryService().GetSoundHandle("TrainCrafting" + this.GetTrain().GetPathId());
                        if (sound == null)
                        {
                            // The sound is started under the shared key and then looked up again,
                            // so that the speed settings below apply to the new handle.
                            this.GetTertiaryService().PlaySoundByName("sfx_wagon_craft_level_" + level, this.WorldPosition, this.GetLayer(), "TrainCrafting" + this.GetTrain().GetPathId());
                            sound = this.GetTertiaryService().GetSoundHandle("TrainCrafting" + this.GetTrain().GetPathId());
                        }
                        else
                        {
                            Contracts.BiomeExtensions.PlayAmbientSound(this.GetLayer(), sound.voice.Value);
                        }

                        if (sound != null)
                        {
                            sound.Pause();

                            if (sound.voice.HasValue)
                            {
                                // A boosted wagon plays the crafting sound at double speed.
                                if (this.IsBoosted())
                                {
                                    sound.SetSpeed(2f);
                                }
                                else
                                {
                                    sound.SetSpeed(1f);
                                }
                            }
                        }
                    }
                    this.alternateAnimation = !this.alternateAnimation;
                }
                else
                {
                    // Clearing the item stops the train's shared crafting sound.
                    if ((this.GetTrain() != null))
                    {
                        this.GetTertiaryService().StopSoundByName("TrainCrafting" + this.GetTrain().GetPathId());
                    }
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Creates the sender that syncs craftedItem. The getter and setter route through
            // GetCraftedItem and SetCraftedItem, and FindById resolves the synced object.
            this.craftedItemSync = Statistics.NetSerializers.CreateSender<Components.SceneObject>(Callbacks.Priority.Low,
                entity => (entity as CraftingWagon).GetCraftedItem(),
                (entity, item) => (entity as CraftingWagon).SetCraftedItem(item),
                this.FindById);
        }

        /// <summary>
        /// Adds new TrackPieces until the finished count reaches MaxOutputs. An in-progress item
        /// does not count, because Outputs() excludes it.
        /// </summary>
        public void FillWorkers()
        {
            Game.Terrain.TrackPiece output;
            while (this.Outputs().Count() < this.MaxOutputs())
            {
                output = new Game.Terrain.TrackPiece();
                ((Presentation.SceneNode) output).Parent = this;
                this.AddChild(output);
            }
        }

        protected override void RefreshLevelVisuals()
        {
            base.RefreshLevelVisuals();

            // The model index is the level plus 1, clamped to 1..3, so level 0 loads "Wagon_1" and
            // level 5 loads "Wagon_3".
            var level = this.GetLevel() + 1;
            if (level >= 3)
            {
                level = 3;
            }

            if (level <= 1)
            {
                level = 1;
            }
            this.renderState = this.GetPrimaryService().LoadModel("Wagon_" + level);
        }

        /// <summary>
        /// Returns every BoxWagon the train enumerates, or an empty list when the wagon has no
        /// train, so callers can use Any and FirstOrDefault without a null check.
        /// </summary>
        private IEnumerable<BoxWagon> NeighbourBoxWagons()
        {
            if (this.GetTrain() == null)
            {
                IEnumerable<BoxWagon> none = new List<BoxWagon>();
                return none;
            }
            else
            {
                return this.GetTrain().EnumerateWagons<BoxWagon>();
            }
        }

        /// <summary>
        /// The weight is 3.2 - 1.2 × toLevel, clamped at 0. The 0.8 floor applies only when
        /// fromLevel equals toLevel. For example, (3, 3) gives 0.8, while (1, 2) gives 3.2 - 2.4 =
        /// 0.8 with no floor.
        /// </summary>
        protected float ComputeWeight(int fromLevel, int toLevel)
        {
            int difference = toLevel - fromLevel;
            float weight = (float) Math.Max(0, 3.2f - (toLevel * 1.2f));
            if (difference == 0 && weight < 0.8f)
            {
                weight = 0.8f;
            }

            return weight;
        }

        /// <summary>
        /// The craft duration is taken from the plain and boosted levels. Boosting raises toLevel
        /// and so shortens the craft.
        /// </summary>
        protected float ComputeRate()
        {
            return this.ComputeWeight(this.GetLevel(), this.GetBoostedLevel());
        }

        protected override void ReleaseCargo()
        {
            base.ReleaseCargo();
            // The loop works on a copy of Children, so it is unaffected if destroying a child
            // changes that collection.
            foreach (Scripting.IMovable child in new List<Scripting.IMovable>(this.Children))
            {
                ((Scripting.Context) child).Destroy(false);
            }
        }

        public override bool CanInteractWith(Gameplay.Worker worker, Components.SceneObject target)
        {
            return base.CanInteractWith(worker, target);
        }

        /// <summary>
        /// Returns nothing while the wagon is blocked or inside the zoom area; otherwise returns
        /// the first finished piece.
        /// </summary>
        public override Components.SceneObject FindSelectable()
        {
            if (this.IsBlocked() || IsInZoomArea)
            {
                return null;
            }
            else
            {
                return this.Outputs().First();
            }
        }

        /// <summary>
        /// Each material can come either from a box wagon or from a block already held, but at
        /// least one box wagon must exist. Free output capacity is also required.
        /// </summary>
        private bool CanStartCrafting()
        {
            if (this.NeighbourBoxWagons().Any(this.CanSupplyActive) && this.NeighbourBoxWagons().Any(this.CanSupplyIdle))
            {
                return this.Outputs().Count() < this.MaxOutputs();
            }
            else
            {
                return false;
            }
        }

        public bool IsCrafting()
        {
            return this.craftTimer.IsRunning;
        }

        /// <summary>
        /// Only the master, non-replayed instance decides when crafts start or stop; other
        /// instances follow through craftedItemSync.
        /// </summary>
        private void TryStartCrafting()
        {
            if (!this.IsMaster || this.IsReplayed)
            {
                return;
            }
            if (this.craftTimer.IsRunning)
            {
                // A running craft that has lost a block is cancelled, and its unfinished item is
                // destroyed.
                if (this.CountActive() <= 0 || this.CountIdle() <= 0)
                {
                    this.craftTimer.Stop();
                    if (this.GetCraftedItem() != null)
                    {
                        this.GetCraftedItem().Destroy(false);
                        this.SetCraftedItem(null);
                    }
                }
            }
            else if (this.CanStartCrafting())
            {
                // The timer restarts before the materials are fetched. If a missing material has
                // no source, the method returns without creating a crafted item.
                this.craftTimer.Restart(this.ComputeRate());
                if (this.CountActive() == 0)
                {
                    // Reparenting the box wagon's primary item moves it into this wagon, where
                    // CountActive is expected to see it.
                    BoxWagon source = this.NeighbourBoxWagons().FirstOrDefault((wagon => wagon.CountPrimary() > 0));
                    if (source == null)
                    {
                        return;
                    }
                    ((Presentation.SceneNode)source.FindPrimary()).Parent = this;
                }

                if (this.CountIdle() == 0)
                {
                    BoxWagon secondSource = this.NeighbourBoxWagons().FirstOrDefault((wagon => wagon.CountSecondary() > 0));
                    if (secondSource == null)
                    {
                        return;
                    }
                    ((Presentation.SceneNode)secondSource.FindSecondary()).Parent = this;
                }

                // SetCraftedItem runs before AddChild, so the new piece is already excluded from
                // Outputs(). It sits one ItemSpacing step past the finished pieces; with 2
                // outputs, z = 0.3.
                this.SetCraftedItem(new Game.Terrain.TrackPiece());
                this.GetCraftedItem().SetLayer(this.GetLayer());
                ((Presentation.SceneNode)this.GetCraftedItem()).Position2 = new Vector3(0, 0, this.Outputs().Count() * ItemSpacing);
                ((Presentation.SceneNode)this.GetCraftedItem()).Parent = this;
                this.AddChild(this.GetCraftedItem());
            }
        }

        /// <summary>
        /// On success, one Wood and one Stone block are destroyed and craftedItem is cleared. The
        /// piece stays a child and now counts as a finished output, and one crafted track is added
        /// to the statistics.
        /// </summary>
        protected void FinishCraft()
        {
            if (this.CountActive() > 0 && this.CountIdle() > 0)
            {
                Game.Terrain.MaterialBlock idleBlock = this.FindIdleSlot();
                Game.Terrain.MaterialBlock activeBlock = this.FindActiveSlot();
                idleBlock.Destroy(true);
                activeBlock.Destroy(true);
                this.SetCraftedItem(null);
                this.craftedItemSync.Remove(this);
                Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.TracksCrafted, Statistics.StatisticsCategory.Add, 1f, null, null);
            } else {
                // If a block disappeared during the craft, the unfinished piece is thrown away
                // instead.
                if (this.GetCraftedItem() != null) {
                    this.GetCraftedItem().Destroy(false);
                    this.SetCraftedItem(null);
                }
            }
        }

        /// <summary>
        /// While a craft is running, the count is 1 plus the number of complete Stone and Wood
        /// pairs; 2 Stone and 1 Wood give 2. With no craft running it is 0.
        /// </summary>
        public int GetLinkCount()
        {
            if (GetCraftedItem() != null)
            {
                return 1 + Math.Min(this.CountActive(), this.CountIdle());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reports the longest unbroken crafting time and the longest stall time as Max statistics.
        /// These are counted only while the train runs outside the zoom area and the wagon is
        /// unblocked; otherwise the tracker is cleared.
        /// </summary>
        private void UpdateActivityStatistics(Statistics.UpdateContext context)
        {
            if (this.IsBlocked())
            {
                activityTracker.Clear2();
            }
            else
            {
                if ((!IsInZoomArea && this.GetTrain() != null) && this.GetTrain().IsRunning())
                {
                    if (this.craftTimer.IsRunning)
                    {
                        // A switch from stalling to crafting resets the tracker, so the next
                        // measurement starts from zero.
                        if (wasIdle)
                        {
                            this.activityTracker.Clear2();
                        }

                        wasIdle = false;
                        if (!this.activityTracker.IsRunning)
                        {
                            this.activityTracker.Begin();
                        }

                        // Elapsed is truncated to a whole number, so 0.9 becomes 0 and nothing is
                        // reported until a full unit has passed.
                        float craftingTime = (int) this.activityTracker.Elapsed;
                        if (craftingTime > 0f)
                        {
                            Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.MaxCraftingWagonProductivityTime, Statistics.StatisticsCategory.Max, craftingTime, null, null);
                        }
                    }
                    else
                    {
                        if (!wasIdle)
                        {
                            this.activityTracker.Clear2();
                        }

                        wasIdle = true;
                        if (!this.activityTracker.IsRunning)
                        {
                            this.activityTracker.Begin();
                        }

                        float idleTime = (int) this.activityTracker.Elapsed;
                        if (idleTime > 0f)
                        {
                            Effects.StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.MaxCraftingWagonStallTime, Statistics.StatisticsCategory.Max, idleTime, null, null);
                        }
                    }

                    this.activityTracker.ApplyState(context);
                }
                else
                {
                    this.activityTracker.Clear2();
                }
            }
        }

        /// <summary>
        /// Ignores the position and returns the first finished piece, or null while blocked.
        /// </summary>
        public override Components.SceneObject PickAt(Vector3 position)
        {
            if (this.IsBlocked())
            {
                return null;
            }
            else
            {
                return this.Outputs().First();
            }
        }

        public override bool TryLink(Components.SceneObject target, bool apply)
        {
            if (this.IsBlocked())
            {
                return false;
            }
            else
            {
                return base.TryLink(target, apply);
            }
        }

        /// <summary>
        /// Always returns null, whatever IsBlocked returns.
        /// </summary>
        public override Components.SceneObject ResolveLink(Components.SceneObject target, bool apply)
        {
            this.IsBlocked();
            return null;
        }

        /// <summary>
        /// Always returns false, whatever IsBlocked returns.
        /// </summary>
        public override bool CanLinkTo(Components.SceneObject target)
        {
            this.IsBlocked();
            return false;
        }

        /// <summary>
        /// The order matters: the timer is advanced, an expired craft is finished, and the refresh
        /// it requests then lets TryStartCrafting begin the next craft in the same update, with the
        /// consumed blocks and the new output already counted. Statistics are updated even while
        /// blocked.
        /// </summary>
        public override void Attach(Statistics.UpdateContext context)
        {
            if (!this.IsBlocked())
            {
                this.craftTimer.ApplyState(context);
                if (this.craftTimer.IsExpired)
                {
                    this.craftTimer.Stop();
                    this.FinishCraft();
                    this.refreshRequested = true;
                }

                if (this.refreshRequested)
                {
                    this.refreshRequested = false;
                    this.TryStartCrafting();
                }
            }

            this.UpdateActivityStatistics(context);
            base.Attach(context);
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            // Remote or replayed instances advance their timer from the frame, because their
            // countdown was started by SetCraftedItem and not in Attach.
            if (!this.IsMaster || this.IsReplayed)
            {
                craftTimer.ApplyState(frame);
            }

            // During a craft, the wagon and the in-progress piece play the level's crafting
            // animation, both synced to craftTimer. The finished pieces play the matching
            // idle-craft animation.
            if (this.craftTimer.IsRunning && this.GetCraftedItem() != null)
            {
                this.RenderState.SetLooping(false);
                this.GetCraftedItem().RenderState.SetLooping(false);
                if (this.GetLevel() == 0)
                {
                    this.RenderState.Play(Contracts.AnimationData.Type.Craft1);
                    this.GetCraftedItem().RenderState.Play(Contracts.AnimationData.Type.Craft1);
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.IdleCraft1);
                    }
                }
                else if (this.GetLevel() == 1)
                {
                    this.RenderState.Play(Contracts.AnimationData.Type.Craft2);
                    this.GetCraftedItem().RenderState.Play(Contracts.AnimationData.Type.Craft2B);
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.Craft2A);
                        track.RenderState.SyncTo(this.craftTimer, true);
                    }
                }
                else if (this.GetLevel() >= 2)
                {
                    this.RenderState.Play(this.alternateAnimation ? Contracts.AnimationData.Type.Craft3A : Contracts.AnimationData.Type.Craft3B);
                    this.GetCraftedItem().RenderState.Play(this.alternateAnimation ? Contracts.AnimationData.Type.Craft3A : Contracts.AnimationData.Type.Craft3B);
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.IdleCraft3);
                    }
                }

                this.RenderState.SyncTo(this.craftTimer, true);
                this.GetCraftedItem().RenderState.SyncTo(this.craftTimer, true);
            }
            else
            {
                // With no craft running, the wagon shows Idle at levels 0 and 1, and the finished
                // pieces show the idle animation for the current level.
                if (this.GetLevel() == 0)
                {
                    this.RenderState.Play(Contracts.AnimationData.Type.Idle);
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.IdleCraft1);
                    }
                }
                else if (this.GetLevel() == 1)
                {
                    this.RenderState.Play(Contracts.AnimationData.Type.Idle);
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.IdleCraft2);
                    }
                }
                else if (this.GetLevel() >= 2)
                {
                    foreach (Game.Terrain.TrackPiece track in Outputs().AsEnumerator())
                    {
                        track.RenderState.Play(Contracts.AnimationData.Type.IdleCraft3);
                    }
                }
            }

            // The shared train sound stops once the countdown has expired.
            if (this.craftTimer.IsExpired && this.GetTrain() != null)
            {
                this.GetTertiaryService().StopSoundByName("TrainCrafting" + this.GetTrain().GetPathId());
            }
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();

            // Only the master pushes the wagon's layer down to its TrackPieces.
            if (this.IsMaster)
            {
                foreach (Game.Terrain.TrackPiece track in this.GetChildren<Game.Terrain.TrackPiece>())
                {
                    track.SetLayer(this.GetLayer());
                }
            }
        }

        /// <summary>
        /// Requests a refresh, then re-stacks every TrackPiece from z = 0 in steps of ItemSpacing
        /// in child order, and returns held blocks to the origin in Idle.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            this.refreshRequested = true;

            Vector3 offset = Vector3.Zero;

            foreach (var child in Children)
            {
                if (child is Game.Terrain.TrackPiece)
                {
                    ((Presentation.SceneNode)child).Position2 = offset;
                    offset += new Vector3(0, 0, ItemSpacing);
                }
                else if (child is Game.Terrain.MaterialBlock)
                {
                    var block = child as Game.Terrain.MaterialBlock;
                    if (block.GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Stone)
                    {
                        ((Presentation.SceneNode)block).Position2 = Vector3.Zero;
                        block.RenderState.Play(Contracts.AnimationData.Type.Idle);
                    }
                    else if (block.GetKind() == Game.Terrain.MaterialBlock.MaterialKind.Wood)
                    {
                        ((Presentation.SceneNode)block).Position2 = Vector3.Zero;
                        block.RenderState.Play(Contracts.AnimationData.Type.Idle);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a child to (true, piece) for every TrackPiece except the current craftedItem, and
        /// to (false, null) otherwise. This is what Outputs() filters on.
        /// </summary>
        private Effects.Pair<bool, Game.Terrain.TrackPiece> SelectOutput(Scripting.IMovable child)
        {
            Game.Terrain.TrackPiece track = child as Game.Terrain.TrackPiece;
            if (track != null && track != this.GetCraftedItem())
            {
                return Effects.PairFactory.Create(true, track);
            }

            return Effects.PairFactory.Create(false, (Game.Terrain.TrackPiece) null);
        }

        /// <summary>
        /// True if this box wagon has a primary item or this crafting wagon already holds a Stone
        /// block.
        /// </summary>
        private bool CanSupplyActive(BoxWagon wagon)
        {
            return wagon.CountPrimary() + this.CountActive() > 0;
        }

        /// <summary>
        /// True if this box wagon has a secondary item or this crafting wagon already holds a Wood
        /// block.
        /// </summary>
        private bool CanSupplyIdle(BoxWagon wagon)
        {
            return wagon.CountSecondary() + this.CountIdle() > 0;
        }
    }
}
