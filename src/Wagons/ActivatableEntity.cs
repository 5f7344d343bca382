/*
 * A wagon with an active flag that controls selection and pinning. Inactive entities are pinned
 * and return no selectable root. Active ones are unpinned and as selectable as their base allows.
 * The flag is synced through StateRef, which reads it with Drag and writes it back through
 * ApplyState. Serialize pushes StateRef ahead of the inherited senders.
 */
using System.Collections.Generic;

namespace Wagons
{
    public class ActivatableEntity : Wagon
    {
        protected Profiles.Sender StateRef;
        private bool isActive;

        public override void Serialize(ref Callbacks.LqBuffer q)
        {
            q.PushAll(StateRef, this.Observers, this.AttachedTracks, this.ExtraFlags, this.IntegerValues, this.OwnerSync, this.SlotSync, this.QuantitySync, this.PlacedSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Profiles.Sender)Slots);
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected bool Drag()
        {
            return this.isActive;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void ApplyState(bool q)
        {
            // Setting the flag also sets Pinned to its inverse: true leaves the entity unpinned,
            // and false pins it.
            StateRef.Remove((Scripting.Context)this);
            this.isActive = q;
            this.Pinned = !q;
        }

        public override Components.SceneObject FindSelectableRoot()
        {
            return this.Drag() ? base.FindSelectableRoot() : (Components.SceneObject)null;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.StateRef = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.High, (Callbacks.ValueFactory<bool>)(q => (q as Wagons.ActivatableEntity).Drag()), (Callbacks.ItemHandler<bool>)((q, r) => (q as Wagons.ActivatableEntity).ApplyState(r)));
        }

        public ActivatableEntity(bool q, Protocols.ItemKind r, int s)
          : base((Screens.StandScreen)null, 0, r, s)
        {
            // The constructor applies the initial flag, so Pinned matches it from the start. The
            // base gets a null stand and 0 for its second argument.
            this.ApplyState(q);
        }
    }
}
