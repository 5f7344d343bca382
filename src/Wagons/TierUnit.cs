/*
 * A tiered wagon that merges into a matching wagon one level lower. CanAttach tests the match, and
 * RequestReplace parents the unit to that wagon. RequestReplace also adds an ActionController
 * child, which performs the upgrade with this unit as passenger. RebuildInfoPanel chooses a
 * display index from Thrust, Drag and upgradeStep.
 */
namespace Wagons
{
    public class TierUnit : Wagon, Statistics.Passenger
    {
        public override void Serialize(
          ref Callbacks.LqBuffer q)
        {
            q.PushAll(this.Observers, this.AttachedTracks, this.ExtraFlags, this.IntegerValues, this.OwnerSync, this.SlotSync, this.QuantitySync, this.PlacedSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Profiles.Sender)Slots);
        }

        public TierUnit(Protocols.ItemKind q, int r, int s, Screens.StandScreen t)
          : base(t, s, q, r)
        {
            this.SetWagonType(q);
        }

        public override bool CanAttach(Gameplay.WagonBase q)
        {
            // A match needs a wagon whose kind equals this unit's Thrust() and whose level is one
            // below Drag(). For example, with Drag() at 3 only a level 2 wagon is accepted.
            return q.GetKind() == this.Thrust() && q.GetLevel() == this.Drag() - 1;
        }

        public override void RequestReplace()
        {
            // The wagon from GetLayer becomes the parent, the train, and the target that the new
            // ActionController upgrades.
            Gameplay.WagonBase o = this.GetLayer();
            ((Presentation.SceneNode)this).Parent = (Scripting.IMovable)o;
            this.SetTrain(o);
            ((Scripting.Context)this).AddChild((Scripting.Context)new Entities.ActionController((Statistics.Passenger)this, o));
        }

        protected override void RebuildInfoPanel()
        {
            base.RebuildInfoPanel();
            // Each branch makes Drag-based SetIndex calls and then ends with ShopItem's Thrust()
            // plus upgradeStep. For example, 2 + 1 gives 3.
            if (((Gameplay.ShopItem)this).Thrust() <= 1)
            {
                if (this.Drag() == 1)
                  this.SetIndex(2);
                if (this.Drag() == 2)
                  this.SetIndex(2);
                this.SetIndex(((Gameplay.ShopItem)this).Thrust() + this.upgradeStep);
            }
            else if (((Gameplay.ShopItem)this).Thrust() == 2)
            {
                if (this.Drag() == 1)
                  this.SetIndex(2);
                if (this.Drag() == 2)
                  this.SetIndex(3);
                this.SetIndex(((Gameplay.ShopItem)this).Thrust() + this.upgradeStep);
            }
            else if (((Gameplay.ShopItem)this).Thrust() >= 3)
            {
                if (this.Drag() == 1)
                  this.SetIndex(2);
                if (this.Drag() == 2)
                  this.SetIndex(3);
                this.SetIndex(((Gameplay.ShopItem)this).Thrust() + this.upgradeStep);
            }
            // Only Locomotive or default-kind units go on to this second pass. At upgradeStep 0 it
            // uses 1 or 2, otherwise 2 or 3, and it again finishes with Thrust() plus upgradeStep.
            if (this.Thrust() != Protocols.ItemKind.Locomotive && this.Thrust() != default(Protocols.ItemKind))
              return;
            if (this.upgradeStep == 0)
            {
                if (this.Drag() == 1)
                  this.SetIndex(1);
                if (this.Drag() == 2)
                  this.SetIndex(2);
            }
            else
            {
                if (this.Drag() == 1)
                  this.SetIndex(2);
                if (this.Drag() == 2)
                  this.SetIndex(3);
            }
            this.SetIndex(((Gameplay.ShopItem)this).Thrust() + this.upgradeStep);
        }
    }
}
