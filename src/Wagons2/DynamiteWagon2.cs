/*
 * Runs a wagon that turns one loaded stone-kind MaterialBlock, called iron here, into a dynamite
 * over a 35-second fuse. Iron is accepted only while neither iron nor dynamite is aboard. Then, in
 * an update that is not blocked, where IsMaster holds, RespawnDynamite restarts fuseTimer and adds
 * a new Dynamite. The iron is destroyed once under 2.5 seconds remain, and after expiry
 * FindSelectableRoot offers the dynamite. The fuse pauses while the wagon is blocked or in the
 * zoom area. fuseTimer's own Sampler serves as the synced sender; Update draws the remaining
 * seconds and UpdateVisuals plays the closing animation.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;

namespace Wagons2
{
    public class DynamiteWagon2 : WagonBase, IUpdateListener, IStatisticsRecorder
    {
        /// <summary>
        /// Set by Record and read only by CanRecord.
        /// </summary>
        private Dynamite linkedDynamite;

        /// <summary>
        /// Assigned fuseTimer.Sampler in Initialize, so Serialize sends the fuse countdown itself.
        /// </summary>
        private Sender fuseChanged;

        /// <summary>
        /// The last seconds of the fuse: the iron is consumed, the numeric countdown stops drawing
        /// and the CraftDynamite animation is scrubbed instead.
        /// </summary>
        private const float CountdownThreshold = 2.5f;

        private const float FuseSeconds = 35f;

        public Countdown fuseTimer;

        /// <summary>
        /// Remembers being inside the zoom area, so fuseChanged is signalled once on entry rather
        /// than on every update.
        /// </summary>
        private bool isBurning;

        /// <summary>
        /// Emoji label made in AttachSprite; ArrangeCargo closes it and ReleaseCargo destroys it,
        /// each then nulling the field.
        /// </summary>
        public FadeTransition ironStack;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(fuseChanged, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public override ItemKind GetKind()
        {
            return ItemKind.Dynamite;
        }

        /// <summary>
        /// Stone reports 0 while no iron is loaded and 1 once iron is aboard; every other kind
        /// reports 1.
        /// </summary>
        public override float GetFillRatio(MaterialBlock.MaterialKind supplyType)
        {
            if (supplyType == MaterialBlock.MaterialKind.Stone)
            {
                if (!(GetIron() != null))
                {
                    return 0f;
                }

                return 1f;
            }

            return 1f;
        }

        /// <summary>
        /// Ignores v and answers whether a dynamite was recorded earlier.
        /// </summary>
        public bool CanRecord(SceneObject v)
        {
            return linkedDynamite != null;
        }

        public void Record(SceneObject v)
        {
            // A non-Dynamite argument stores null through the as-cast.
            linkedDynamite = v as Dynamite;
        }

        private Dynamite GetDynamite()
        {
            return FindChild<Dynamite>();
        }

        private MaterialBlock GetIron()
        {
            return FindChild<MaterialBlock>();
        }

        /// <summary>
        /// A new dynamite starts with fuse count 0; OnUpgraded later sets it to GetBoostedLevel() where IsMaster
        /// holds.
        /// </summary>
        public override void ResetState()
        {
            Dynamite pn = new Dynamite(0);
            pn.Parent = this;
            AddChild(pn);
            fuseTimer.Reset(true);
        }

        protected override void RefreshLevelVisuals()
        {
            base.RefreshLevelVisuals();
            // The skin index is GetLevel() + 1 clamped to 1..3, e.g. GetLevel() = 5 gives "DynamiteWagon_3".
            int num = GetLevel() + 1;
            if (num >= 3)
            {
                num = 3;
            }

            if (num <= 1)
            {
                num = 1;
            }

            renderState = GetPrimaryService().LoadModel("DynamiteWagon_" + num);
            // From skin 2 upward, the label rises to 1.2 and the iron slot moves to negative x at
            // z 1.2.
            if (num >= 2)
            {
                labelAnchor = new Vector3(0f, 0f, 1.2f);
                ironSlotOffset = new Vector3(-0.3375f, 0f, 1.2f);
            }
        }

        protected override void OnUpgraded()
        {
            base.OnUpgraded();
            // Keeps the held dynamite's fuse count equal to GetBoostedLevel(); the comparison
            // skips setting a value that is already equal.
            if (IsMaster && GetDynamite() != null && GetDynamite().GetFuseCount() != GetBoostedLevel())
            {
                GetDynamite().SetFuseCount(GetBoostedLevel());
            }
        }

        public override string FormatDescription(string locKey)
        {
            // The format argument is fixed at 2 whatever the level.
            return string.Format(locKey, 2);
        }

        public override List<Pair<string, string>> GetStats()
        {
            // Three stat rows: the formatted fuse time, the "3" row with the current level shown
            // as a plus bonus, and the iron emoji.
            return new List<Pair<string, string>>
            {
                PairFactory.Create<string, string>(Strings.FormatSeconds(FuseSeconds), (string)null),
                PairFactory.Create<string, string>("3", "+" + GetLevel()), PairFactory.Create<string, string>("Emoji/Iron", (string)null)
            };
        }

        public override void Initialize()
        {
            base.Initialize();
            fuseChanged = fuseTimer.Sampler;
        }

        private readonly Vector3 countdownOffset = new Vector3(0.16f, 0.15f, 0.31f);

        private Vector3 ironSlotOffset = new Vector3(0.3375f, 0f, 1.125f);

        protected Vector3 ironOffset = new Vector3(0f, 0f, 1.6f);

        public DynamiteWagon2()
            : base("DynamiteWagon_1", 1.6f, 0.75f, Switch.On)
        {
            labelAnchor = new Vector3(0f, 0f, 1.125f);
            // Built with the 35-second duration at high priority; each cycle begins with the
            // Restart in RespawnDynamite.
            fuseTimer = new Countdown(FuseSeconds, Priority.High, null, false);
        }

        protected override void AttachSprite()
        {
            base.AttachSprite();
            // The label sits at ironOffset, 1.6 above the wagon.
            ironStack = LabelFactory.CreateEmojiLabel("Iron");
            ironStack.BaseOffset = ironOffset;
            Attach(ironStack);
        }

        public override void Reset()
        {
            base.Reset();
        }

        protected override void DropCargo()
        {
            // A dynamite whose fuse has expired is triggered before the base drop; one still
            // counting down is not.
            if (fuseTimer.IsExpired && GetDynamite() != null)
            {
                GetDynamite().Trigger();
            }

            base.DropCargo();
        }

        protected override void OnDetach()
        {
            base.OnDetach();
        }

        protected override void ReleaseCargo()
        {
            base.ReleaseCargo();
            // Unlike DropCargo, any held dynamite is triggered here whatever the state of the
            // fuse.
            if (GetDynamite() != null)
            {
                GetDynamite().Trigger();
            }

            if (ironStack != null)
            {
                ironStack.Destroy(false);
                ironStack = null;
            }

            // The loop walks a copy of Children while each child is destroyed.
            List<IMovable> list = new List<IMovable>(Children);
            foreach (IMovable v in list)
            {
                ((Context)v).Destroy(false);
            }
        }

        public bool IsFuseLit()
        {
            return fuseTimer.IsExpired;
        }

        public override bool CanTake(SceneObject v)
        {
            MaterialBlock block;
            // Accepts stone only, and only into an empty wagon: held iron or a held dynamite
            // refuses it.
            return GetIron() == null && ObjectLookup.TryCast<MaterialBlock, SceneObject>(v, out block) && block.GetKind() == MaterialBlock.MaterialKind.Stone && GetDynamite() == null;
        }

        public override bool CanAcceptKind(MaterialBlock.MaterialKind supplyType)
        {
            return GetIron() == null && supplyType == MaterialBlock.MaterialKind.Stone && GetDynamite() == null;
        }

        public override bool TryLink(SceneObject v, bool dryRun)
        {
            if (base.TryLink(v, dryRun))
            {
                return true;
            }

            // Reached only after the base class has declined; the block's velocity is zeroed
            // before it is parented.
            if (CanTake(v) && !IsBlocked())
            {
                if (!dryRun)
                {
                    v.SetVelocity(Vector3.Zero);
                    v.Parent = this;
                }

                return true;
            }

            return false;
        }

        public override SceneObject FindSelectable()
        {
            // While no iron is loaded, the held dynamite, possibly null, is offered; with iron
            // aboard, nothing is.
            if (GetIron() == null)
            {
                return GetDynamite();
            }

            return null;
        }

        public override SceneObject FindSelectableRoot()
        {
            // Actual pickup also needs the fuse expired, so a dynamite still counting down is not
            // handed out.
            if (GetIron() == null && GetDynamite() != null && fuseTimer.IsExpired)
            {
                return GetDynamite();
            }

            return null;
        }

        private float FuseDuration()
        {
            return FuseSeconds;
        }

        /// <summary>
        /// Only runs where IsMaster holds and needs loaded iron; restarting the fuse and spawning happen
        /// together so the countdown matches the new dynamite.
        /// </summary>
        private void RespawnDynamite()
        {
            if (!IsMaster)
            {
                return;
            }

            if (GetIron() == null)
            {
                return;
            }

            fuseTimer.Restart(FuseDuration());
            Dynamite pn = new Dynamite(GetBoostedLevel());
            pn.Parent = this;
            pn.Position2 = Vector3.Zero;
            AddChild(pn);
        }

        public override void Attach(UpdateContext q)
        {
            // ApplyState runs on every update, including while the fuse is paused.
            fuseTimer.ApplyState(q);
            // The fuse runs only while IsBlocked() is false and the wagon is not visible to the camera;
            // otherwise it pauses.
            if (!IsBlocked() && !IsInZoomArea)
            {
                if (GetDynamite() != null)
                {
                    // The fuse resumes only while a dynamite is held.
                    fuseTimer.Resume();
                }

                // Within the first 2 seconds of a 35-second fuse, that is while more than 33
                // remain, fuseChanged is signalled each update; 34.5 remaining qualifies, 32 does
                // not.
                if (fuseTimer.Remaining > FuseDuration() - 2f)
                {
                    fuseChanged.Remove(this);
                }

                // Iron is consumed once under 2.5 seconds remain, for example at 2.4; it must be
                // gone before FindSelectableRoot offers the dynamite.
                if (!fuseTimer.IsExpired && fuseTimer.Remaining < CountdownThreshold && GetIron() != null)
                {
                    GetIron().Destroy(false);
                }

                // CanTake admits iron only when no dynamite is held, so a new cycle follows each
                // pickup once iron is loaded again and the wagon is active.
                if (GetDynamite() == null && GetIron() != null && !IsInactive())
                {
                    RespawnDynamite();
                }
            }
            else
            {
                fuseTimer.Pause();
            }

            if (IsInZoomArea)
            {
                if (!isBurning)
                {
                    fuseChanged.Remove(this);
                    isBurning = true;
                }
            }
            else
            {
                isBurning = false;
            }

            base.Attach(q);
        }

        public override void UpdateVisuals(FrameContext q)
        {
            base.UpdateVisuals(q);
            if (IsInZoomArea)
            {
                renderState.Play(AnimationData.Type.Idle);
                return;
            }

            if (fuseTimer.IsRunning && !fuseTimer.IsExpired)
            {
                float num = fuseTimer.GetElapsedFraction();
                // In the last 2.5 seconds, the CraftDynamite frame is chosen from the time left.
                // With 1.25 remaining and 11 frames, num is 0.5 and the frame is round(0.5 × 10) =
                // 5; it nears the last frame as Remaining nears 0.
                if (fuseTimer.Remaining < CountdownThreshold)
                {
                    renderState.Play(AnimationData.Type.CraftDynamite);
                    renderState.SetLooping(false);
                    num = fuseTimer.Remaining / CountdownThreshold;
                    renderState.SetFrame((int)Math.Round((double)((1f - num) * (AnimationData.FrameCounts[AnimationData.Type.CraftDynamite] - 1))));
                    GetTertiaryService().PlaySoundByName("sfx_wagon_dynamite", new Vector3?(WorldPosition), GetLayer(), (string)null);
                }
                else
                {
                    renderState.Play(AnimationData.Type.Idle);
                }
            }
            else if (fuseTimer.IsExpired && GetDynamite() != null)
            {
                // An expired fuse with the dynamite still aboard shows IdleCraft on the wagon.
                renderState.Play(AnimationData.Type.IdleCraft);
            }
            else
            {
                renderState.Play(AnimationData.Type.Idle);
            }

            if (GetDynamite() != null)
            {
                // Outside the zoom area, the held dynamite plays IdleCraft.
                GetDynamite().RenderState.Play(AnimationData.Type.IdleCraft);
            }
        }

        public void Update(FrameContext q)
        {
            // Draws the whole seconds left, rounded up by adding 1 before truncating and padded to
            // three digits, so 12.4 becomes "013". It stops once 2.5 seconds remain, where the
            // animation takes over, and is never drawn while inactive.
            if (!IsInactive() && fuseTimer.IsRunning && !fuseTimer.IsExpired && fuseTimer.Remaining > CountdownThreshold)
            {
                q.Input2.Batcher.DrawString3D(string.Format("{0:000}", (int)(fuseTimer.Remaining + 1f)), WorldPosition + countdownOffset, GetPrimaryService().Font(), 0.0026f, Color.White, Axis.Option1);
            }
        }

        public override void ArrangeCargo()
        {
            base.ArrangeCargo();
            // Blocks stack upward from ironSlotOffset by each block's height.
            Vector3 vector = ironSlotOffset;
            foreach (MaterialBlock item in GetChildren<MaterialBlock>())
            {
                item.RenderState.Play(AnimationData.Type.Idle);
                item.Position2 = vector;
                vector += new Vector3(0f, 0f, item.RenderState.GetHeight());
            }

            Frozen();
            // Once cargo is arranged, the iron emoji label is closed and the field cleared.
            if (ironStack != null)
            {
                ironStack.RequestClose();
                ironStack = null;
            }
        }
    }
}
