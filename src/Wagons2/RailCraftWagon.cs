/*
 * Runs a two-slot crafter: one wood block in craftSlot1 and one stone block in craftSlot2. As soon
 * as TryLink fills the second slot, CompleteRailCraft destroys both ingredients and adds a
 * TrackPiece as craftOutput. It also starts the 3-second craftingHolder and plays a crafting sound
 * keyed to the train's path id. While the output waits, no ingredient is accepted. Once the timer
 * has stopped, FindSelectableRoot hands the output over and clears it, and ResolveLink puts it
 * back if the exchange fails. Three senders built in Initialize carry the two slots and the
 * output.
 */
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
    internal class RailCraftWagon : WagonBase
    {
        private Sender craftSlotChanged;

        private Sender railSlotChanged;

        private Sender outputChanged;

        /// <summary>
        /// Wood slot, null when empty; set by TryLink or by a received value, and cleared by
        /// CompleteRailCraft.
        /// </summary>
        private MaterialBlock craftSlot1;

        /// <summary>
        /// Stone slot, handled the same way as craftSlot1.
        /// </summary>
        private MaterialBlock craftSlot2;

        /// <summary>
        /// The finished TrackPiece awaiting pickup; while it is non-null, TryLink refuses
        /// everything.
        /// </summary>
        private SceneObject craftOutput;

        /// <summary>
        /// Started by each craft. On expiry, Attach stops it, which makes the output available to
        /// FindSelectableRoot, and CancelRailCraft stops the crafting sound first.
        /// </summary>
        private Countdown craftingHolder;

        private const float CraftSeconds = 3f;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(craftSlotChanged, railSlotChanged, outputChanged, upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public override ItemKind GetKind()
        {
            return ItemKind.Crafting;
        }

        public MaterialBlock GetCraftSlot()
        {
            return craftSlot1;
        }

        public MaterialBlock GetRailSlot()
        {
            return craftSlot2;
        }

        public SceneObject GetOutput()
        {
            return craftOutput;
        }

        public override void Initialize()
        {
            // Each setter also plays IdleCraft on a received block, as TryLink does locally; here
            // the senders are built before base.Initialize runs.
            craftSlotChanged = NetSerializers.CreateSender<MaterialBlock>(Priority.Medium, (Context q) => (q as RailCraftWagon).craftSlot1, delegate (Context q, MaterialBlock value)
            {
                (q as RailCraftWagon).craftSlot1 = value;
                if (value != null)
                {
                    value.RenderState.Play(AnimationData.Type.IdleCraft);
                }
            }, FindById);
            railSlotChanged = NetSerializers.CreateSender<MaterialBlock>(Priority.Medium, (Context q) => (q as RailCraftWagon).craftSlot2, delegate (Context q, MaterialBlock value)
            {
                (q as RailCraftWagon).craftSlot2 = value;
                if (value != null)
                {
                    value.RenderState.Play(AnimationData.Type.IdleCraft);
                }
            }, FindById);
            outputChanged = NetSerializers.CreateSender<SceneObject>(Priority.Medium, (Context q) => (q as RailCraftWagon).craftOutput, delegate (Context q, SceneObject value)
            {
                (q as RailCraftWagon).craftOutput = value;
            }, FindById);
            base.Initialize();
        }

        private readonly Vector3 craftSlotOffset = new Vector3(-0.27f, 0f, 0.5f);

        private readonly Vector3 railSlotOffset = new Vector3(0.27f, 0f, 0.5f);

        private readonly Vector3 craftStackStep = new Vector3(0f, 0f, 0.6f);

        private readonly Vector3 railStackStep = new Vector3(0f, 0f, 0.6f);

        public RailCraftWagon()
            : base("Wagon_1", 1.6f, 0.75f, Switch.On)
        {
            craftingHolder = new Countdown(3f, Priority.Low, null, false);
        }

        /// <summary>
        /// A block that CanTake accepts is allowed outright; anything else goes to the base rules.
        /// </summary>
        public override bool CanInteractWith(Worker pk, SceneObject v)
        {
            if (CanTake(v))
            {
                return true;
            }

            return base.CanInteractWith(pk, v);
        }

        public override SceneObject FindSelectable()
        {
            // Peeks at the output without clearing it, and only once the timer is not running;
            // ResolveLink's dry run relies on this.
            if (craftingHolder.IsRunning)
            {
                return null;
            }

            return craftOutput;
        }

        public override bool CanTake(SceneObject v)
        {
            if (v is MaterialBlock)
            {
                return CanAcceptKind((v as MaterialBlock).GetKind());
            }

            return false;
        }

        /// <summary>
        /// A blocked wagon accepts nothing. Otherwise wood needs craftSlot1 empty and stone needs
        /// craftSlot2 empty, so each kind is capped at one.
        /// </summary>
        public override bool CanAcceptKind(MaterialBlock.MaterialKind supplyType)
        {
            if (IsBlocked())
            {
                return false;
            }

            if (supplyType == MaterialBlock.MaterialKind.Wood && craftSlot1 == null)
            {
                return true;
            }

            if (supplyType == MaterialBlock.MaterialKind.Stone && craftSlot2 == null)
            {
                return true;
            }

            return false;
        }

        protected bool HasBothSlots()
        {
            if (craftSlot1 != null)
            {
                return craftSlot2 != null;
            }

            return false;
        }

        /// <summary>
        /// Needs both slots filled. The output is created and signalled first; then both
        /// ingredients are destroyed and both slot fields cleared and signalled.
        /// </summary>
        protected void CompleteRailCraft()
        {
            craftingHolder.Start();
            craftOutput = new TrackPiece();
            craftOutput.SetLayer(GetLayer());
            craftOutput.Parent = this;
            craftOutput.Position2 = Vector3.Zero;
            AddChild(craftOutput);
            outputChanged.Remove(this);
            craftSlot2.Destroy(false);
            craftSlot1.Destroy(false);
            craftSlot2 = null;
            craftSlot1 = null;
            craftSlotChanged.Remove(this);
            railSlotChanged.Remove(this);
            // The sound name includes the train's path id, so CancelRailCraft can look up the same
            // handle.
            GetTertiaryService().PlaySoundByName("sfx_train_rail_crafting", new Vector3?(WorldPosition), GetLayer(), "TrainCrafting" + GetTrain().GetPathId());
        }

        protected void CancelRailCraft()
        {
            // After CompleteRailCraft both slots are empty, so this stops the crafting sound when
            // the timer expires.
            if (!HasBothSlots())
            {
                GetTertiaryService().GetSoundHandle("TrainCrafting" + GetTrain().GetPathId()).Stop(false);
            }
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();
            // Where IsMaster holds, stored track pieces follow the wagon's layer after every update.
            if (IsMaster)
            {
                foreach (TrackPiece item in GetChildren<TrackPiece>())
                {
                    item.SetLayer(GetLayer());
                }
            }
        }

        public override SceneObject FindSelectableRoot()
        {
            // Selectable is cleared on every call, even when nothing is returned.
            Selectable = false;
            if (IsBlocked())
            {
                return null;
            }

            // Handing the output over clears the field, so a second call returns null; ResolveLink
            // restores it if the exchange then fails.
            if (craftOutput != null && !craftingHolder.IsRunning)
            {
                SceneObject result = craftOutput;
                craftOutput = null;
                return result;
            }

            return null;
        }

        public override bool TryLink(SceneObject v, bool dryRun)
        {
            if (IsBlocked())
            {
                return false;
            }

            // While a finished piece waits, no ingredient is accepted.
            if (craftOutput != null)
            {
                return false;
            }

            if (v is MaterialBlock)
            {
                MaterialBlock block = v as MaterialBlock;
                // Stone fills craftSlot2 at railSlotOffset, and if wood is already waiting the
                // craft completes in the same call. With wood loaded, adding stone places it and
                // then destroys both as a TrackPiece appears.
                if (block.GetKind() == MaterialBlock.MaterialKind.Stone && craftSlot2 == null)
                {
                    if (!dryRun)
                    {
                        craftSlot2 = block;
                        craftSlot2.Parent = this;
                        craftSlot2.Position2 = railSlotOffset;
                        craftSlot2.RenderState.Play(AnimationData.Type.IdleCraft);
                        railSlotChanged.Remove(this);
                        if (craftSlot2 != null && craftSlot1 != null)
                        {
                            CompleteRailCraft();
                        }
                    }

                    return true;
                }

                if (block.GetKind() == MaterialBlock.MaterialKind.Wood && craftSlot1 == null)
                {
                    if (!dryRun)
                    {
                        craftSlot1 = block;
                        craftSlot1.Parent = this;
                        craftSlot1.Position2 = craftSlotOffset;
                        craftSlot1.RenderState.Play(AnimationData.Type.IdleCraft);
                        craftSlotChanged.Remove(this);
                        if (craftSlot2 != null && craftSlot1 != null)
                        {
                            CompleteRailCraft();
                        }
                    }

                    return true;
                }

                // A material that fits neither empty slot goes to the base class; non-material
                // values are refused.
                return base.TryLink(v, dryRun);
            }

            return false;
        }

        /// <summary>
        /// Swaps an offered ingredient for the waiting output. A real run takes the output through
        /// FindSelectableRoot; a dry run peeks with FindSelectable, which leaves it in place.
        /// </summary>
        public override SceneObject ResolveLink(SceneObject v, bool dryRun)
        {
            if (IsBlocked())
            {
                return null;
            }

            SceneObject nn = null;
            if (!dryRun)
            {
                nn = FindSelectableRoot();
            }
            else
            {
                nn = FindSelectable();
            }

            if (nn == null)
            {
                return null;
            }

            if (nn == this)
            {
                return nn;
            }

            // TryLink refuses while the output waits, which the real exchange has taken by now; a
            // dry run, which leaves it in place, asks whether the freed slots take the ingredient.
            if (dryRun ? CanTake(v) : TryLink(v, dryRun))
            {
                return nn;
            }

            // When a real exchange fails, the output that was taken is put back and signalled
            // again.
            if (!dryRun)
            {
                craftOutput = nn;
                outputChanged.Remove(this);
            }

            return null;
        }

        /// <summary>
        /// Besides answering, a matching block is parented here, placed at its slot and set to
        /// IdleCraft, while the slot fields are left unset.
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
                if (block.GetKind() == MaterialBlock.MaterialKind.Stone && craftSlot2 == null)
                {
                    block.Position2 = railSlotOffset;
                    block.Parent = this;
                    block.RenderState.Play(AnimationData.Type.IdleCraft);
                    return true;
                }

                if (block.GetKind() == MaterialBlock.MaterialKind.Wood && craftSlot1 == null)
                {
                    block.Position2 = craftSlotOffset;
                    block.Parent = this;
                    block.RenderState.Play(AnimationData.Type.IdleCraft);
                    return true;
                }

                return false;
            }

            return false;
        }

        public override void Attach(UpdateContext q)
        {
            // A blocked wagon neither advances nor expires the timer.
            if (!IsBlocked())
            {
                craftingHolder.ApplyState(q);
                if (craftingHolder.IsExpired)
                {
                    // CancelRailCraft runs before Stop, in the update where the timer is first
                    // seen expired.
                    CancelRailCraft();
                    craftingHolder.Stop();
                }
            }

            base.Attach(q);
        }

        public override void UpdateVisuals(FrameContext q)
        {
            base.UpdateVisuals(q);
            // While the timer runs, the output's one-shot Craft animation follows it; afterwards
            // the output loops IdleCraft until it is picked up.
            if (craftingHolder.IsRunning && craftOutput != null)
            {
                craftOutput.RenderState.SetLooping(false);
                craftOutput.RenderState.Play(AnimationData.Type.Craft);
                craftOutput.RenderState.SyncTo(craftingHolder, true);
            }
            else if (!craftingHolder.IsRunning && craftOutput != null)
            {
                craftOutput.RenderState.Play(AnimationData.Type.IdleCraft);
                craftOutput.RenderState.SetLooping(true);
            }
        }
    }
}
