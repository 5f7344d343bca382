/*
 * Runs a wagon that holds up to five wood and five stone blocks and turns one of each into a
 * TrackPiece over a 3.2-second countdown. Blocks arrive through TryLink or ResolveLink.
 * ArrangeCargo then lays them out and sets arrangementPending, and the next unblocked Attach calls
 * StartCraftIfReady. Where IsMaster holds, that call starts craftTimer and adds the unfinished
 * piece as pendingCraft. When the timer expires, Attach calls CompleteCraft, which consumes one
 * block of each kind and clears pendingCraft, so the piece becomes an idle output that
 * FindSelectableRoot hands out. pendingCraft and isCrafting are carried by the two senders built
 * in Initialize.
 */
using System.Collections.Generic;
using Callbacks;
using Components;
using Contracts;
using Game.Terrain;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons2
{
    internal class CraftWagon : WagonBase
    {
        /// <summary>
        /// Changed only through SetActive, including when onCraftingChanged delivers a received
        /// value; while true, FindSelectable and FindSelectableRoot return null.
        /// </summary>
        private bool isCrafting;

        /// <summary>
        /// Carries isCrafting at high priority; its getter reads IsActive and its setter calls
        /// SetActive.
        /// </summary>
        private Sender onCraftingChanged;

        private Sender onPendingCraftChanged;

        /// <summary>
        /// The TrackPiece being crafted, already a child of this wagon; FindIdleOutputs skips it,
        /// so it can't be picked up until CompleteCraft sets this back to null. Null while no craft
        /// is underway.
        /// </summary>
        private SceneObject pendingCraft;

        /// <summary>
        /// Drives each craft; Attach checks it for expiry, and UpdateVisuals syncs the pending
        /// piece's Craft animation to it.
        /// </summary>
        private Countdown craftTimer;

        private const float CraftSeconds = 3.2f;

        private const int MaxRailSlots = 5;

        private const int MaxStandardSlots = 5;

        /// <summary>
        /// Raised by ArrangeCargo and cleared by the next unblocked Attach, so StartCraftIfReady
        /// runs once per rearrangement rather than on every update.
        /// </summary>
        private bool arrangementPending;

        /// <summary>
        /// Pushes this wagon's two senders ahead of the shared wagon fields, the same trailing list
        /// the other wagons in these files push.
        /// </summary>
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(onCraftingChanged, onPendingCraftChanged, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public override ItemKind GetKind()
        {
            return ItemKind.Crafting;
        }

        public bool IsActive()
        {
            return isCrafting;
        }

        public void SetActive(bool v)
        {
            // Only a real change calls Remove on onCraftingChanged, the same call made after the
            // other synced field changes in these classes; setting the same value again does
            // nothing.
            if (isCrafting != v)
            {
                onCraftingChanged.Remove(this);
                isCrafting = v;
            }
        }

        /// <summary>
        /// Counts stone children, which ArrangeCargo stacks from railSlotOffset; CanHoldPiece,
        /// TryLink and CanLinkTo compare this against 5, and StartCraftIfReady needs it above 0.
        /// </summary>
        public int CountRailSlots()
        {
            int num = 0;
            foreach (MaterialBlock item in GetChildren<MaterialBlock>())
            {
                if (item.GetKind() == MaterialBlock.MaterialKind.Stone)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Counts wood children, which ArrangeCargo stacks from standardSlotOffset; capped at 5 by
        /// the same checks.
        /// </summary>
        public int CountStandardSlots()
        {
            int num = 0;
            foreach (MaterialBlock item in GetChildren<MaterialBlock>())
            {
                if (item.GetKind() == MaterialBlock.MaterialKind.Wood)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Returns the first finished piece, or null when only the pending piece or nothing is
        /// held.
        /// </summary>
        public SceneObject FirstCraft()
        {
            foreach (TrackPiece item in FindIdleOutputs())
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Lazily yields every TrackPiece child except pendingCraft, in child order; each caller
        /// takes at most the first.
        /// </summary>
        private IEnumerable<TrackPiece> FindIdleOutputs()
        {
            foreach (TrackPiece item in GetChildren<TrackPiece>())
            {
                if (!item.Equals(pendingCraft))
                {
                    yield return item;
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // pendingCraft goes at low priority, with FindById passed alongside the getter and
            // setter.
            onPendingCraftChanged = NetSerializers.CreateSender<SceneObject>(Priority.Low, (Context q) => (q as CraftWagon).pendingCraft, delegate (Context q, SceneObject value)
            {
                pendingCraft = value;
            }, FindById);
            onCraftingChanged = LqFactory.Create<bool>(Priority.High, (Context q) => IsActive(), delegate (Context q, bool value)
            {
                (q as CraftWagon).SetActive(value);
            });
        }

        /// <summary>
        /// Start of the wood stack; railSlotOffset mirrors it in x for the stone stack.
        /// </summary>
        private readonly Vector3 standardSlotOffset = new Vector3(-0.27f, 0f, 0.5f);

        private readonly Vector3 railSlotOffset = new Vector3(0.27f, 0f, 0.5f);

        private readonly Vector3 standardStackStep = new Vector3(0f, 0f, 0.6f);

        private readonly Vector3 railStackStep = new Vector3(0f, 0f, 0.6f);

        public CraftWagon()
            : base("Wagon_1", 1.6f, 0.75f, Switch.On)
        {
            // Built once with the 3.2-second duration; StartCraftIfReady is what starts it.
            craftTimer = new Countdown(CraftSeconds, Priority.Low, null, false);
        }

        protected override void ReleaseCargo()
        {
            base.ReleaseCargo();
            // The loop walks a copy of Children while each child is destroyed.
            List<IMovable> list = new List<IMovable>(Children);
            foreach (IMovable v in list)
            {
                ((Context)v).Destroy(false);
            }
        }

        /// <summary>
        /// A placement is refused outright while IsBlocked() or IsInactive() holds, even when the piece would fit.
        /// </summary>
        public override bool CanInteractWith(Worker pk, SceneObject v)
        {
            if (IsBlocked() || IsInactive())
            {
                return false;
            }

            // A block that CanHoldPiece accepts is allowed without asking the base class; anything
            // else falls back to the base rules.
            if (CanHoldPiece(v))
            {
                return true;
            }

            return base.CanInteractWith(pk, v);
        }

        /// <summary>
        /// Returns null while crafting is flagged; otherwise defers to FindSelectableRoot, which
        /// checks that flag again.
        /// </summary>
        public override SceneObject FindSelectable()
        {
            if (IsActive())
            {
                return null;
            }

            return FindSelectableRoot();
        }

        /// <summary>
        /// True for a wood block while fewer than 5 wood are held, or for a stone block while fewer
        /// than 5 stone are held. With 5 wood and 2 stone, a wood block is refused and a stone
        /// block accepted. Non-MaterialBlock values give false.
        /// </summary>
        public bool CanHoldPiece(SceneObject v)
        {
            if (IsBlocked() || IsInactive())
            {
                return false;
            }

            if (v is MaterialBlock)
            {
                MaterialBlock block = v as MaterialBlock;
                if (block.GetKind() == MaterialBlock.MaterialKind.Wood && CountStandardSlots() < 5)
                {
                    return true;
                }

                if (block.GetKind() == MaterialBlock.MaterialKind.Stone && CountRailSlots() < 5)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first wood child in Children order, or null; CompleteCraft destroys the
        /// result.
        /// </summary>
        protected MaterialBlock FindStandardCraft()
        {
            foreach (SceneObject dCw in Children)
            {
                if (dCw is MaterialBlock && (dCw as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Wood)
                {
                    return dCw as MaterialBlock;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first stone child in Children order, or null; CompleteCraft destroys it
        /// together with the wood one.
        /// </summary>
        protected MaterialBlock FindRailCraft()
        {
            foreach (SceneObject dCw in Children)
            {
                if (dCw is MaterialBlock && (dCw as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Stone)
                {
                    return dCw as MaterialBlock;
                }
            }

            return null;
        }

        /// <summary>
        /// True only at exactly 5 and 5; for example, 5 wood and 4 stone give false.
        /// </summary>
        protected bool IsFullyStocked()
        {
            return CountStandardSlots() == 5 && CountRailSlots() == 5;
        }

        /// <summary>
        /// Only runs where IsMaster holds, so the timer and the new piece are created in one place and
        /// reach others through onPendingCraftChanged.
        /// </summary>
        private void StartCraftIfReady()
        {
            if (!IsMaster)
            {
                return;
            }

            // Needs at least one block of each kind. With 3 wood and 0 stone, a running timer is
            // stopped and the unfinished piece discarded.
            if (CountRailSlots() > 0 && CountStandardSlots() > 0)
            {
                // A running timer is left alone, so rearranging mid-craft neither restarts the
                // countdown nor adds a second piece.
                if (!craftTimer.IsRunning)
                {
                    craftTimer.Start();
                    // The new piece sits at the wagon origin, where ArrangeCargo also starts its
                    // column of track pieces.
                    pendingCraft = new TrackPiece();
                    pendingCraft.Position2 = Vector3.Zero;
                    pendingCraft.Parent = this;
                    AddChild(pendingCraft);
                    onPendingCraftChanged.Remove(this);
                }
            }
            else if (craftTimer.IsRunning)
            {
                craftTimer.Stop();
                if (pendingCraft != null)
                {
                    pendingCraft.Destroy(false);
                    pendingCraft = null;
                    onPendingCraftChanged.Remove(this);
                }
            }
        }

        protected void CompleteCraft()
        {
            // Consumes one wood and one stone; the finished piece stays a child, and clearing
            // pendingCraft turns it into an idle output. With 2 wood and 1 stone, this leaves 1
            // wood, 0 stone and one output.
            if (CountRailSlots() > 0 && CountStandardSlots() > 0)
            {
                MaterialBlock block = FindStandardCraft();
                MaterialBlock block2 = FindRailCraft();
                block.Destroy(false);
                block2.Destroy(false);
                pendingCraft = null;
                onPendingCraftChanged.Remove(this);
            }
            else if (pendingCraft != null)
            {
                // Reached when an ingredient is gone by the time the timer expires; the unfinished
                // piece is destroyed instead of being finished.
                pendingCraft.Destroy(false);
                pendingCraft = null;
                onPendingCraftChanged.Remove(this);
            }
        }

        /// <summary>
        /// Hands out the first finished piece unless the wagon is blocked or crafting is flagged;
        /// pendingCraft is never returned.
        /// </summary>
        public override SceneObject FindSelectableRoot()
        {
            if (IsBlocked())
            {
                return null;
            }

            if (IsActive())
            {
                return null;
            }

            foreach (TrackPiece item in FindIdleOutputs())
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Stone is tested first, and everything else falls to the wood branch. So a stone block
        /// offered while 5 stones are held fails the wood test there and returns false. With dryRun
        /// the answer is given but the block is not parented. Non-material values go to the base
        /// class.
        /// </summary>
        public override bool TryLink(SceneObject v, bool dryRun)
        {
            if (IsBlocked())
            {
                return false;
            }

            if (v is MaterialBlock)
            {
                MaterialBlock block = v as MaterialBlock;
                if (block.GetKind() == MaterialBlock.MaterialKind.Stone && CountRailSlots() < 5)
                {
                    if (!dryRun)
                    {
                        block.Parent = this;
                    }
                }
                else
                {
                    if (block.GetKind() != MaterialBlock.MaterialKind.Wood || CountStandardSlots() >= 5)
                    {
                        return false;
                    }

                    if (!dryRun)
                    {
                        block.Parent = this;
                    }
                }

                return true;
            }

            return base.TryLink(v, dryRun);
        }

        /// <summary>
        /// Acts as an exchange: the offered block is linked only when a finished piece exists to
        /// hand back, and that piece is returned on success. If the root is the wagon itself, it is
        /// returned without linking. dryRun passes straight through to TryLink.
        /// </summary>
        public override SceneObject ResolveLink(SceneObject v, bool dryRun)
        {
            if (IsBlocked())
            {
                return null;
            }

            SceneObject nn = null;
            nn = FindSelectableRoot();
            if (nn == null)
            {
                return null;
            }

            if (nn == this)
            {
                return nn;
            }

            if (TryLink(v, dryRun))
            {
                return nn;
            }

            return null;
        }

        /// <summary>
        /// Applies the same capacity test as CanHoldPiece, without the IsInactive check.
        /// </summary>
        public override bool CanLinkTo(SceneObject v)
        {
            if (IsBlocked())
            {
                return false;
            }

            if (v is MaterialBlock)
            {
                MaterialBlock block = v as MaterialBlock;
                if (block.GetKind() == MaterialBlock.MaterialKind.Stone && CountRailSlots() < 5)
                {
                    return true;
                }

                if (block.GetKind() == MaterialBlock.MaterialKind.Wood && CountStandardSlots() < 5)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public override void Attach(UpdateContext q)
        {
            // While blocked, the craft step is skipped entirely: arrangementPending stays set and
            // craftTimer gets no update until the wagon is unblocked.
            if (!IsBlocked())
            {
                if (arrangementPending)
                {
                    arrangementPending = false;
                    StartCraftIfReady();
                }

                craftTimer.ApplyState(q);
                if (craftTimer.IsExpired)
                {
                    craftTimer.Stop();
                    CompleteCraft();
                }
            }

            base.Attach(q);
        }

        public override void UpdateVisuals(FrameContext q)
        {
            base.UpdateVisuals(q);
            // Where IsMaster does not hold, the timer is driven from the synced pendingCraft: it runs
            // while a piece is pending and stops once it is cleared.
            if (!IsMaster)
            {
                if (pendingCraft != null && !craftTimer.IsRunning)
                {
                    craftTimer.Start();
                }

                craftTimer.ApplyState((UpdateContext)q);
                if (pendingCraft == null)
                {
                    craftTimer.Stop();
                }
            }

            // Plays the pending piece's one-shot Craft animation, synced to craftTimer so the
            // animation's progress follows the countdown.
            if (craftTimer.IsRunning && pendingCraft != null)
            {
                pendingCraft.RenderState.SetLooping(false);
                pendingCraft.RenderState.Play(AnimationData.Type.Craft);
                pendingCraft.RenderState.SyncTo(craftTimer, true);
            }

            // Every finished piece plays IdleCraft.
            foreach (TrackPiece item in FindIdleOutputs())
            {
                item.RenderState.Play(AnimationData.Type.IdleCraft);
            }
        }

        public override void ArrangeCargo()
        {
            base.ArrangeCargo();
            // Flags the next Attach to re-check whether a craft can start with the new cargo.
            arrangementPending = true;
            Vector3 vector3 = standardSlotOffset;
            Vector3 vector2 = railSlotOffset;
            Vector3 vector4 = Vector3.Zero;
            // Track pieces stack 0.15 apart upward from the origin. Blocks stack upward from their
            // slot offset by each block's own height: wood blocks 0.3 high sit at z 0.5, 0.8 and
            // 1.1.
            float num = 0.15f;
            foreach (SceneObject item in Children)
            {
                if (item is MaterialBlock)
                {
                    MaterialBlock block = item as MaterialBlock;
                    if (block.GetKind() == MaterialBlock.MaterialKind.Stone)
                    {
                        block.Position2 = vector2;
                        block.RenderState.Play(AnimationData.Type.Idle);
                        vector2 += new Vector3(0f, 0f, block.RenderState.GetHeight());
                    }
                    else if (block.GetKind() == MaterialBlock.MaterialKind.Wood)
                    {
                        block.Position2 = vector3;
                        block.RenderState.Play(AnimationData.Type.Idle);
                        vector3 += new Vector3(0f, 0f, block.RenderState.GetHeight());
                    }
                }
                else if (item is TrackPiece)
                {
                    item.Position2 = vector4;
                    vector4 += new Vector3(0f, 0f, num);
                }
            }
        }
    }
}
