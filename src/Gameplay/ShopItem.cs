/*
 * A shop item held by a StandScreen slot, with an owner, a quantity, a slot index and a placed
 * flag. Four senders built in Initialize replicate owner, slot, quantity and the placed flag. The
 * setters for quantity and placed, and the owner capture, call Remove(this) on the matching sender
 * after changing the value. Setting placed detaches the item, plays a sound, and stops it from
 * being drawn by the animation methods and Remove. GetSecondaryService sends the item back to its
 * owner, or destroys it when it has no slot.
 */
using Microsoft.Xna.Framework;

namespace Gameplay
{
    public abstract class ShopItem : Game.Terrain.PhysicsBody, Statistics.IDrawable, Game.Terrain.IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor
    {
        protected Profiles.Sender OwnerSync;

        protected Profiles.Sender SlotSync;

        protected Profiles.Sender QuantitySync;

        protected Profiles.Sender PlacedSync;

        private Entities.WorldObject owner;

        protected Screens.StandScreen Slot;

        /// <summary>
        /// Replicated as a byte, so values outside 0–255 wrap when sent. For example, 300 arrives
        /// as 44.
        /// </summary>
        private int quantity;

        /// <summary>
        /// Defaults to -1 from the constructor and is not replicated by any of the four senders.
        /// </summary>
        private int index;

        private bool placed;

        [System.Runtime.CompilerServices.SpecialName]
        public Screens.StandScreen GetSlot()
        {
            return Slot;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Entities.WorldObject GetOwner()
        {
            return owner;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Drag()
        {
            return quantity;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetQuantity(int value)
        {
            // The QuantitySync setter also calls this method, so received values take the same
            // path.
            quantity = value;
            QuantitySync.Remove(this);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Thrust()
        {
            return index;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetIndex(int value)
        {
            index = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetLayer()
        {
            return placed;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void ApplyState(bool value)
        {
            // Only a real change notifies the sender or plays the place sound. Setting the same
            // value again does nothing.
            if (value != placed)
            {
                placed = value;
                PlacedSync.Remove(this);
                if (value)
                {
                    // A placed item is detached from whatever was carrying it.
                    Parent = null;
                    GetTertiaryService().PlaySoundByName("sfx_shop_item_place", WorldPosition, Contracts.Kind.Option0);
                }
            }
        }

        // Drawn in the zoomed station view (where the shop is), not in the normal view.
        public override bool IsMovable
        {
            get { return true; }
        }

        public override bool IsSolid
        {
            get { return false; }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Unlike the locomotive sync, these senders are built after base.Initialize.
            OwnerSync = Statistics.NetSerializers.CreateSender<Entities.WorldObject>(Callbacks.Priority.High, (Scripting.Context context) => ((ShopItem)context).owner, delegate (Scripting.Context context, Entities.WorldObject value)
            {
                ((ShopItem)context).owner = value;
            }, base.FindById);
            SlotSync = Statistics.NetSerializers.CreateSender<Screens.StandScreen>(Callbacks.Priority.High, (Scripting.Context context) => ((ShopItem)context).Slot, delegate (Scripting.Context context, Screens.StandScreen value)
            {
                ((ShopItem)context).Slot = value;
            }, base.FindById);
            // The getter truncates the quantity to a byte.
            QuantitySync = Callbacks.LqFactory.Create<byte>(Callbacks.Priority.High, (Scripting.Context context) => (byte)((ShopItem)context).Drag(), delegate (Scripting.Context context, byte value)
            {
                ((ShopItem)context).SetQuantity(value);
            });
            PlacedSync = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.High, (Scripting.Context context) => ((ShopItem)context).GetLayer(), delegate (Scripting.Context context, bool value)
            {
                ((ShopItem)context).ApplyState(value);
            });
        }

        public ShopItem(Profiles.Shape shape, Screens.StandScreen slot, int slotIndex = -1)
            : base(false, 0f, 0.5f, 0.5f, shape, Callbacks.Priority.Medium, Scripting.Switch.On)
        {
            // The slot index is stored through SetIndex, and movement.Duration is set to 20.
            Settled = false;
            Slot = slot;
            SetIndex(slotIndex);
            movement.Duration = 20f;
        }

        public void GetPrimaryService()
        {
            // Only a WorldObject parent becomes the owner; any other parent leaves the owner
            // unchanged.
            if (Parent is Entities.WorldObject)
            {
                owner = Parent as Entities.WorldObject;
                OwnerSync.Remove(this);
            }
        }

        public override bool Selectable
        {
            get { return true; }
        }

        public override Components.SceneObject FindSelectableRoot()
        {
            // Returns no selectable root when the slot reports that this item does not fit.
            if (Slot != null && !Slot.CanFit(this))
            {
                return null;
            }

            return base.FindSelectableRoot();
        }

        protected override void OnParentRemoved(Scripting.IMovable parent)
        {
            base.OnParentRemoved(parent);
            if (renderState != null)
            {
                renderState.Play(Contracts.AnimationData.Type.Idle);
            }

            GetTertiaryService().PlaySoundByName("sfx_shop_item_throw", WorldPosition, Contracts.Kind.Option0);
        }

        protected override void OnParentAssigned(Scripting.IMovable parent)
        {
            base.OnParentAssigned(parent);
            GetTertiaryService().PlaySoundByName("sfx_shop_item_select", WorldPosition, Contracts.Kind.Option0);
        }

        internal void GetSecondaryService()
        {
            // Without a slot the item is destroyed. Otherwise, if it is not on its owner, its
            // velocity and position are zeroed and it is reparented there. When owner is null,
            // this clears Parent.
            if (Slot == null)
            {
                Destroy(false);
            }
            else if (Parent as Scripting.Context != owner)
            {
                SetVelocity(Vector3.Zero);
                Position2 = Vector3.Zero;
                Parent = owner;
            }
        }

        public override void Remove(Interop2.FrameContext frame)
        {
            // A placed item skips the base Remove entirely.
            if (!GetLayer())
            {
                base.Remove(frame);
            }
        }

        public int GetRenderLayer()
        {
            // Layer 9, against 1 for ScrewPart.
            return 9;
        }

        public void PlayOpenAnimation(Interop2.FrameContext frame)
        {
            if (!GetLayer())
            {
                renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo143);
            }
        }

        public void PlayCloseAnimation(Interop2.FrameContext frame)
        {
            if (!GetLayer())
            {
                renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo76);
            }
        }
    }
}
