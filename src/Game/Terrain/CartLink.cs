/*
 * Connects workers to a MineCart. A worker within one unit of the cart can put an item into it,
 * take the cart's first child, or send the cart off again. TryLink and Release both end in
 * MineCart.StartMoving. That call turns a stopped cart into one moving forward, and a cart resting
 * at the end into one moving back. The cart is set in the constructor and tracked by the sender
 * built in Initialize, which Serialize pushes ahead of the base senders.
 */
using Callbacks;
using Components;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Scripting;
using Statistics;
using System;

namespace Game.Terrain
{
    public class CartLink : SceneObject
    {
        protected Sender effect;

        protected MineCart cart;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.effect, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // The sender reads and writes the cart field directly, and incoming ids are resolved
            // back to a cart through FindById.
            this.effect = NetSerializers.CreateSender<MineCart>(Priority.High, (Context x) => ((CartLink)x).cart, delegate (Context x, MineCart y)
            {
                ((CartLink)x).cart = y;
            }, new Func<int, Context>(((Context)this).FindById));
        }

        private int stackLimit;

        public CartLink(MineCart q) : base(true, Priority.Medium, Switch.On)
        {
            // Handed to the cart's current child when it decides whether one more item may be
            // stacked on it.
            this.stackLimit = 3;
            cart = q;
        }

        public override bool HasPendingOverride
        {
            get
            {
            return base.HasPendingOverride;
            }
            set
            {
            // The value goes to the cart first, so the cart and this link end up holding the same
            // flag.
            this.cart.HasPendingOverride = value;
            base.HasPendingOverride = value;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override BoundingBox GetBounds()
        {
            // A zero-size box at the origin.
            return new BoundingBox(Vector3.Zero, Vector3.Zero);
        }

        public override void Add(FrameContext q)
        {
        }

        public override void Remove(FrameContext q)
        {
        }

        private bool IsNearCart()
        {
            // Comparing the squared distance with 1 means closer than one unit with no square
            // root. For example, an offset of (0.6, 0.7, 0) gives 0.85 and counts as near.
            return this.cart != null && (this.WorldPosition - this.cart.WorldPosition).LengthSquared() < 1f;
        }

        public override bool CanInteractWith(Worker q, SceneObject r)
        {
            // A worker can interact while empty-handed or carrying a block, a tool or dynamite.
            return this.IsNearCart() && (r is MaterialBlock || r is Tool || r == null || r is Dynamite);
        }

        public override SceneObject FindSelectable()
        {
            return this.FindSelectableRoot();
        }

        public override SceneObject FindSelectableRoot()
        {
            if (!this.IsNearCart())
            {
                return null;
            }
            // Returns the cart's first child, or null when the cart holds nothing.
            foreach (SceneObject current in this.cart.GetChildren<SceneObject>())
            {
                return current;
            }
            return null;
        }

        public override bool TryLink(SceneObject q, bool r)
        {
            // When r is true the method only reports whether the link would succeed. When r is
            // false it also moves the item into the cart and starts the cart.
            if (!this.IsNearCart())
            {
                return false;
            }
            SceneObject top = this.cart.FindChild<SceneObject>();
            if (top != null)
            {
                // If the cart already holds something, that item must be an IStatisticsFilter that
                // accepts q under stackLimit. Any other kind of occupant refuses the link.
                if (top is IStatisticsFilter && (top as IStatisticsFilter).Accepts(q, this.stackLimit))
                {
                    if (!r)
                    {
                        q.Parent = this.cart;
                        this.cart.StartMoving();
                    }
                    return true;
                }
            }
            else
            {
                // An empty cart accepts any item.
                if (!r)
                {
                    q.Parent = this.cart;
                    this.cart.StartMoving();
                }
                return true;
            }
            return false;
        }

        public void Release()
        {
            // Away from the cart, nothing happens.
            if (this.IsNearCart())
            {
                this.cart.StartMoving();
            }
        }
    }
}
