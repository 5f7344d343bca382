/*
 * A fixed, solid crate item. It cannot be moved, uses a 0.5 by 0.5 shape, and loads the Crate_1
 * model through the primary service when it is constructed. Serialize pushes only inherited
 * senders, since the crate adds no synced fields of its own.
 */
namespace Wagons
{
    public class CrateEntity : Gameplay.ShopItem, Statistics.Passenger
    {
        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsMovable
        {
            get { return false; }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsSolid
        {
            get { return true; }
        }

        public override void Serialize(
          ref Callbacks.LqBuffer q)
        {
            q.PushAll(this.OwnerSync, this.SlotSync, this.QuantitySync, this.PlacedSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Profiles.Sender)Slots);
        }

        public CrateEntity(Screens.StandScreen q)
          : base(new Profiles.Shape(0.5f, 0.5f, 0.0f, 0.0f), q, 1)
        {
            this.renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Crate_1");
        }
    }
}
