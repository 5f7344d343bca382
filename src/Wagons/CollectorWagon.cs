/*
 * A wagon that holds wood blocks and, while one of them is loaded, pulls nearby world blocks into
 * BoxWagons of the same train. Attach loads one wood child for a 15 s load timer and destroys it
 * when the timer expires. While a block is loaded, a collect timer fires on an interval that
 * shrinks with level. Each time it fires, the current target block moves into the first BoxWagon
 * that can take it, and FindNextBlock picks the nearest acceptable wood or stone block within
 * range. The loaded and targeted blocks are synchronized through senders. UpdateVisuals streams
 * repeller particles from the target and plays the collecting animation and sound while loading is
 * under way.
 */
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using Wagons2;

namespace Wagons
{
    public class CollectorWagon : WagonBase, IStatisticsRecorder
    {
        public override void Serialize(ref LqBuffer q)
        {
            // The first three entries are the load timer's sampler and the senders for the loaded
            // and targeted blocks. The remaining entries match those pushed by BrakeWagon.
            q.PushAll(this.designSync, this.loadedSync, this.collectedSync, this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, this.Slot);
        }

        public override ItemKind GetKind()
        {
            return ItemKind.Collector;
        }

        private MaterialBlock GetLoadedBlock()
        {
            return this.loadedBlock;
        }

        private void SetLoadedBlock(MaterialBlock q)
        {
            // Marks the sender only when the block actually changes, so setting the same block
            // again sends nothing.
            if (q != this.loadedBlock)
            {
                this.loadedBlock = q;
                this.loadedSync.Remove(this);
            }
        }

        public bool CanRecord(SceneObject q)
        {
            // True only after Record has received a non-null object, and never for the block
            // currently loaded.
            return this.hasTarget && q != this.GetLoadedBlock();
        }

        public void Record(SceneObject q)
        {
            this.hasTarget = (q != null);
        }

        private float CollectInterval(int q, int r)
        {
            // q is the plain level and r the boosted level. The plain level is capped at 2 while
            // the boost difference is kept, and the interval then drops 0.5 s per combined step,
            // with a floor of 0.5 s.
            int num = r - q;
            if (q >= 2)
            {
                q = 2;
            }
            // Examples: level 0 with no boost gives 2.5 s, level 1 boosted to 2 gives 1.5 s, and
            // level 3 boosted to 4 gives r = 2 + 1 = 3, which is 1.0 s.
            r = q + num;
            return System.Math.Max(0.5f, 2.5f - r * 0.5f);
        }

        private float CurrentInterval()
        {
            return this.CollectInterval(GetLevel(), GetBoostedLevel());
        }

        private MaterialBlock GetCollectedBlock()
        {
            return this.collectedBlock;
        }

        private void SetCollectedBlock(MaterialBlock q)
        {
            if (q != this.collectedBlock)
            {
                this.collectedBlock = q;
                this.collectedSync.Remove(this);
            }
        }

        private int Capacity()
        {
            // Capacity is 3 plus the boosted level, which CanTake, CanAcceptKind and GetFillRatio
            // compare against the child count.
            return 3 + GetBoostedLevel();
        }

        private int RangeForLevel(int q)
        {
            // Range grows by 2 per level: 3 at level 0 and 7 at level 2.
            return 3 + q * 2;
        }

        private int Range()
        {
            return this.RangeForLevel(GetBoostedLevel());
        }

        public override float GetFillRatio(MaterialBlock.MaterialKind q)
        {
            // The wood ratio counts every child against capacity. Any other kind reports 1,
            // meaning full.
            if (q == MaterialBlock.MaterialKind.Wood) return (float)Children.Count / (float)Capacity();
            return 1f;
        }

        public override string FormatDescription(string q)
        {
            // The range gain between consecutive boosted levels is always 2. The speed gain is a
            // percentage: at level 1 with boost 1, it is 2.5 / 2.0 - 1, which shows as "25".
            float num = 1,
                num2 = this.RangeForLevel(GetBoostedLevel()) - this.RangeForLevel(GetBoostedLevel() - 1),
                num3 = (this.CollectInterval(GetLevel() - 1, GetBoostedLevel() - 1) / this.CollectInterval(GetLevel() - 1, GetBoostedLevel()) - 1) * 100;
            return string.Format(q, num2.ToString("0"), num3.ToString("0"), num.ToString("0"));
        }

        public override List<Pair<string, string>> GetStats()
        {
            List<Pair<string, string>> list = new List<Pair<string, string>>();
            int baseRange = this.RangeForLevel(0);
            int rangeBonus = this.RangeForLevel(GetLevel()) - baseRange;
            list.Add(PairFactory.Create<string, string>(baseRange.ToString(), "+" + rangeBonus));
            // The interval row shows the level 0 interval of 2.5 s with "-" the reduction at the
            // current level. At level 1 with no boost that is 2.5 - 2.0 = 0.5.
            float baseInterval = this.CollectInterval(0, 0);
            float intervalBonus = baseInterval - this.CollectInterval(GetLevel(), GetBoostedLevel());
            list.Add(PairFactory.Create<string, string>(baseInterval.ToString(), "-" + intervalBonus));
            // The third row is a fixed "3" with a bonus of twice the plain level.
            int num3 = 2 * GetLevel();
            list.Add(PairFactory.Create<string, string>("3", "+" + num3));
            list.Add(PairFactory.Create<string, string>("Emoji/Wood", null));
            return list;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The load timer's sampler serves as the design sender.
            this.designSync = this.loadTimer.Sampler;
            // Both block senders route through the setters and resolve received references through
            // FindById.
            this.loadedSync = NetSerializers.CreateSender<MaterialBlock>(Priority.High, (Context q) => (q as CollectorWagon).GetLoadedBlock(), (Context q, MaterialBlock r) => (q as CollectorWagon).SetLoadedBlock(r), new System.Func<int, Context>(this.FindById));
            this.collectedSync = NetSerializers.CreateSender<MaterialBlock>(Priority.High, (Context q) => (q as CollectorWagon).GetCollectedBlock(), (Context q, MaterialBlock r) => (q as CollectorWagon).SetCollectedBlock(r), new System.Func<int, Context>(this.FindById));
        }

        private Vector3 cargoOffset = new Vector3(-0.3375f, 0f, 0.7f);

        /// <summary>
        /// UpdateVisuals divides the collect interval by this value to set the repeller's emitter
        /// time.
        /// </summary>
        private int emitterDivisor = 4;

        /// <summary>
        /// Each loaded wood block is consumed after this many seconds.
        /// </summary>
        private float loadDuration = 15f;

        protected Vector3 woodOffset = new Vector3(0f, 0f, 1.6f);

        public CollectorWagon()
            : base("CollectorWagon_1", 1.6f, 0.75f, Switch.On)
        {
            // Places the label anchor at the wagon's length.
            this.labelAnchor = new Vector3(0f, 0f, this.GetLength());
            this.loadTimer = new Countdown(this.loadDuration, Priority.High, null, false);
            // The collect timer is created and started with the interval for the current level.
            this.collectTimer = new Countdown(this.CurrentInterval(), Priority.High, null, false);
            this.collectTimer.Restart(this.CurrentInterval());
            this.MaxLevel = 2;
            // The repeller steers particles toward points measured from this wagon's position.
            this.repeller = new WagonRepeller(this);
        }

        protected override void AttachSprite()
        {
            base.AttachSprite();
            this.WoodMarker = LabelFactory.CreateEmojiLabel("Wood");
            this.WoodMarker.BaseOffset = this.woodOffset;
            (this as SceneNode).Attach(this.WoodMarker);
        }

        protected override void RefreshLevelVisuals()
        {
            base.RefreshLevelVisuals();
            // Clamps the level plus one to a model index from 1 to 3, the same mapping BrakeWagon
            // uses.
            int num = GetLevel() + 1;
            if (num >= 3)
            {
                num = 3;
            }
            if (num <= 1)
            {
                num = 1;
            }
            this.renderState = this.GetPrimaryService().LoadModel("CollectorWagon_" + num);
        }

        public override bool CanTake(SceneObject q)
        {
            MaterialBlock block = q as MaterialBlock;
            // Accepts only wood blocks, and only while the child count is below capacity.
            return block != null && block.GetKind() == MaterialBlock.MaterialKind.Wood && Children.Count < Capacity();
        }

        public override bool CanAcceptKind(MaterialBlock.MaterialKind q)
        {
            return q == MaterialBlock.MaterialKind.Wood && Children.Count < Capacity();
        }

        public override bool TryLink(SceneObject q, bool r)
        {
            // The base link is tried first. This class's wood handling applies only when the base
            // declines.
            if (base.TryLink(q, r))
            {
                return true;
            }
            if (this.CanTake(q) && !this.IsBlocked())
            {
                // When r is true, the call only reports whether the link would succeed. Otherwise
                // the block is stopped and parented to this wagon.
                if (!r)
                {
                    q.SetVelocity(Vector3.Zero);
                    q.Parent = this;
                }
                return true;
            }
            return false;
        }

        public override SceneObject PickAt(Vector3 q)
        {
            if (this.IsBlocked())
            {
                return null;
            }
            // Returns nothing when the wagon has one child or none, so the last block cannot be
            // picked.
            if (this.GetChildren<SceneObject>().Count<SceneObject>() <= 1)
            {
                return null;
            }
            foreach (var r in this.GetChildren<SceneObject>())
            {
                // Returns the first child that is not the loaded block, which stays in the wagon
                // until it is consumed.
                if (r != this.GetLoadedBlock())
                {
                    return r;
                }
            }
            return null;
        }

        public override void UpdateVisuals(FrameContext q)
        {
            base.UpdateVisuals(q);
            bool flag = IsInZoomArea;
            // Particles stream from the target block only while a load is running outside the zoom
            // area. The emitter is re-parented to the current target every frame.
            if (GetCollectedBlock() != null && this.loadTimer.IsRunning && !flag)
            {
                repeller.Emit(GetCollectedBlock().RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Ascend);
                repeller.ParentNode = GetCollectedBlock();
                if (!repeller.IsActive)
                {
                    repeller.Restart();
                }
            }
            else
            {
                repeller.Stop();
            }
            // Ties the particle emission period to the collect interval, for example 2.5 / 4 =
            // 0.625 s at level 0.
            repeller.SetEmitterTime(this.CurrentInterval() / (float)this.emitterDivisor);
            repeller.Update(q, true);
            if (!flag && this.loadTimer.IsRunning)
            {
                RenderState.Play(AnimationData.Type.Collect);
                // The sound handle key includes the train's path id, so each train gets its own
                // loop. With no train, the key is just "WColl".
                GetTertiaryService().PlaySoundByName("sfx_wagon_collector", WorldPosition, GetLayer(), "WColl" + GetTrain()?.GetPathId().ToString());
                return;
            }
            RenderState.Play(AnimationData.Type.Idle);
            GetTertiaryService().GetSoundHandle("WColl" + GetTrain()?.GetPathId().ToString())?.Stop(false);
        }

        private Sender loadedSync,
            collectedSync;

        protected Sender designSync;

        private Countdown loadTimer,
            collectTimer;

        /// <summary>
        /// Picks the next target block. It takes a world block only if some BoxWagon in the train
        /// can accept its kind: wood when one can take wood, stone when one can take stone.
        /// </summary>
        private void FindNextBlock(UpdateContext q)
        {
            bool acceptsLoad = false,
                acceptsCollect = false;
            if (GetTrain() == null) return;
            foreach (WagonBase pl in GetTrain().GetWagonList())
            {
                if (pl is BoxWagon)
                {
                    BoxWagon qq = (pl as BoxWagon);
                    if ((pl as BoxWagon).CanAcceptKind(MaterialBlock.MaterialKind.Stone))
                    {
                        acceptsCollect = true;
                    }
                    if (qq.CanAcceptKind(MaterialBlock.MaterialKind.Wood))
                    {
                        acceptsLoad = true;
                    }
                }
            }
            // Only blocks whose parent is a WorldObject qualify, which excludes blocks already
            // held by wagons. The nearest match within Range() wins.
            SceneObject found = q.Input.FindNearestNode(WorldPosition, radius: Range(), filter: (SceneObject candidate) =>
            {
                if (candidate is MaterialBlock && candidate.Parent is WorldObject)
                {
                    MaterialBlock block = candidate as MaterialBlock;
                    return block.GetKind() == MaterialBlock.MaterialKind.Wood && acceptsLoad || block.GetKind() == MaterialBlock.MaterialKind.Stone && acceptsCollect;
                }
                return false;
            });
            // When nothing matches, the target becomes null, and Attach searches again the next
            // time the collect timer expires.
            SetCollectedBlock(found as MaterialBlock);
        }

        public override void DrawNormal(FrameContext q)
        {
            base.DrawNormal(q);
            if (!IsBlocked())
            {
                repeller.Draw(q.Input2);
            }
        }

        public override void Attach(UpdateContext q)
        {
            if (GameContext.EnableReplays)
            {
                return;
            }
            base.Attach(q);
            // Drops the target once its parent is no longer an IAffected.
            if (GetCollectedBlock() != null && !(GetCollectedBlock().Parent is IAffected))
            {
                SetCollectedBlock(null);
            }
            if (!IsBlocked() && !IsInZoomArea)
            {
                // The load timer advances only when the wagon is not blocked and not in the zoom
                // area.
                this.loadTimer.ApplyState(q);
                // When a load finishes, the loaded wood block is destroyed and cleared, and the
                // next block is taken in the same update.
                if (this.loadTimer.IsExpired)
                {
                    this.loadTimer.Stop();
                    if (GetLoadedBlock() != null)
                    {
                        GetLoadedBlock().Destroy(true);
                        SetLoadedBlock(null);
                    }
                }
                if (GetLoadedBlock() == null)
                {
                    // Loads the first block child, if any, and restarts the 15 s load timer. With
                    // no children the timer stays stopped and collection pauses.
                    SetLoadedBlock(this.FindChild<MaterialBlock>());
                    if (GetLoadedBlock() != null)
                    {
                        this.loadTimer.Restart(this.loadDuration);
                    }
                }
                // Blocks are collected only while a load is running.
                if (this.loadTimer.IsRunning)
                {
                    if (!this.collectTimer.IsRunning)
                    {
                        this.collectTimer.Start();
                    }
                    this.collectTimer.ApplyState(q);
                    // A target that has left the world, for example one already picked up, is
                    // dropped before the timer is checked.
                    if (GetCollectedBlock() != null && !(GetCollectedBlock().Parent is WorldObject))
                    {
                        SetCollectedBlock(null);
                    }
                    if (this.collectTimer.IsExpired)
                    {
                        if (GetCollectedBlock() != null && GetTrain() != null)
                        {
                            // The target goes to the first BoxWagon in train order that can take
                            // it. If none can, the target is cleared anyway.
                            foreach (WagonBase x in GetTrain().GetWagonList())
                            {
                                if (x is BoxWagon)
                                {
                                    BoxWagon wagon = x as BoxWagon;
                                    if (wagon != null && wagon.CanTake(GetCollectedBlock()))
                                    {
                                        GetCollectedBlock().Parent = wagon;
                                        break;
                                    }
                                }
                            }
                            SetCollectedBlock(null);
                        }
                        // A new search and timer restart happen only when no target remains. If a
                        // target exists but the train is null, the expired timer stays as it is
                        // until a later update.
                        if (GetCollectedBlock() == null)
                        {
                            this.FindNextBlock(q);
                            this.collectTimer.Restart(this.CurrentInterval());
                        }
                    }
                }
            }
        }

        public override void ArrangeCargo()
        {
            base.ArrangeCargo();
            Vector3 vector = this.cargoOffset;
            // The loaded block sits at the bottom of the stack when it is still a child. Every
            // other block stacks upward by the height of the blocks below it, so a 0.2-high loaded
            // block puts the next one at Z 0.9.
            if (this.GetLoadedBlock() != null && this.Children.Contains(this.GetLoadedBlock()))
            {
                GetLoadedBlock().Position2 = vector;
                vector += new Vector3(0f, 0f, GetLoadedBlock().RenderState.GetHeight());
            }
            foreach (var o in this.GetChildren<MaterialBlock>())
            {
                o.RenderState.Play(AnimationData.Type.Idle);
                if (o != GetLoadedBlock())
                {
                    o.Position2 = vector;
                    vector += new Vector3(0f, 0f, o.RenderState.GetHeight());
                }
            }
            this.Frozen();
            // Once cargo has been arranged, the wood label is closed and dropped.
            if (this.WoodMarker != null)
            {
                this.WoodMarker.RequestClose();
                this.WoodMarker = null;
            }
        }

        protected override void OnDetach()
        {
            this.repeller.Stop();
            // Only the local authority clears the target and stops collecting. The repeller stops
            // on every instance.
            if (IsLocalAuthority)
            {
                SetCollectedBlock(null);
                this.collectTimer.Stop();
            }
            base.OnDetach();
        }

        protected override void ReleaseCargo()
        {
            this.repeller.Stop();
            if (IsLocalAuthority)
            {
                SetCollectedBlock(null);
                this.collectTimer.Stop();
            }
            if (this.WoodMarker != null)
            {
                this.WoodMarker.Destroy(false);
                this.WoodMarker = null;
            }
            base.ReleaseCargo();
            // Loops over a copy of Children, so destroying each child does not rely on the live
            // collection staying unchanged.
            foreach (IMovable child in new List<IMovable>(this.Children))
            {
                ((Context)child).Destroy(false);
            }
        }

        private MaterialBlock loadedBlock;

        /// <summary>
        /// Set by Record and read by CanRecord.
        /// </summary>
        private bool hasTarget;

        /// <summary>
        /// The world block that the next collect timer expiry will move into a BoxWagon.
        /// </summary>
        private MaterialBlock collectedBlock;

        private WagonRepeller repeller;

        public FadeTransition WoodMarker;
    }
}
