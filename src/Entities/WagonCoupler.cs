/*
 * Turns a wagon shop item into a real wagon in its train, the first time the coupler is updated
 * after being woken. Initialize must run before Serialize, because it builds the sender that syncs
 * the wagon reference. Resize then records the statistic, inserts or swaps in a new wagon, reports
 * it to the network, detaches the item and puts the coupler back to sleep.
 */
using System;
using Callbacks;
using Components;
using Gameplay;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Wagons;

namespace Entities
{
  public sealed class WagonCoupler : Context, IScalable, IUpdatable
  {
    /// <summary>
    /// Built in Initialize, so it is null until Initialize has run.
    /// </summary>
    private Sender wagonSync;
    private Wagon wagon;
    
    public override void Serialize(ref LqBuffer buffer)
    {
      buffer.PushAll(wagonSync, (Sender)Slot);
    }
    public override void Initialize()
    {
      base.Initialize();
      // The wagon is synced as a reference, resolved on the receiving side through FindById.
      wagonSync = NetSerializers.CreateSender(Priority.High, new ValueFactory<Wagon>(context => (context as WagonCoupler).wagon), new ItemHandler<Wagon>((context, value) => (context as WagonCoupler).wagon = value), new Func<int, Context>(FindById));
    }
    public WagonCoupler(Wagon wagon) : base(Switch.On)
    {
      this.wagon = wagon;
    }
    public int Scale()
    {
      // Always 0, so the coupler adds nothing to scaling.
      return 0;
    }
    public void Resize(UpdateContext context)
    {
      // With no wagon or no layer there is nothing to place, and the coupler only goes back to
      // sleep.
      if (wagon != null && wagon.GetLayer() != null)
      {
        // Statistics and the autosave timer are touched only in live play, and only for wagons
        // that are not activatable.
        if ((!IsReplayed) && !(wagon is ActivatableEntity))
        {
          GameContext.GetCurrent().GetMenuController().UpdateStatistic(wagon.Thrust(), 0);
          GameContext.GetCurrent().GetMenuController().ResetAutoSaveTimer();
        }
        // Placement needs an active coupler, live play, and a false result from the shop item's
        // GetLayer().
        if (IsActive && (!IsReplayed) && (!((ShopItem)wagon).GetLayer()))
        {
          // The new wagon takes its kind from Thrust() and its level from Drag().
          WagonBase newWagon = WagonBase.Create(wagon.Thrust());
          newWagon.SetLevel(wagon.Drag());
          bool placed = false;
          if (wagon.GetLayer().GetTrain().HasRoomForCars())
          {
            // Inserted right after the layer's position: a layer at index 2 puts the new wagon at
            // index 3.
            wagon.GetLayer().GetTrain().InsertWagon(wagon.GetLayer().GetTrain().GetWagons().IndexOf(wagon.GetLayer()) + 1, newWagon);
            placed = true;
            if (!IsReplayed)
            {
              GameApp.Network?.OnItemEvent(((SceneObject)newWagon).GetLayer(), newWagon.GetKind(), newWagon.GetLevel(), context.Input.Tracks[0].GetHeadPosition().X, false);
            }
          }
          else
          {
            // With no room, the wagon at the layer's own index is replaced, but only if
            // CanRemoveWagon allows it; the second argument tells whether the item has a slot.
            int index = wagon.GetLayer().GetTrain().GetWagons().IndexOf(wagon.GetLayer());
            WagonBase existing = wagon.GetLayer().GetTrain().GetWagons()[index];
            if (wagon.GetLayer().GetTrain().CanRemoveWagon(existing, wagon.GetSlot() != null))
            {
              wagon.GetLayer().GetTrain().ReplaceWagon(index, newWagon);
              placed = true;
              if (!IsReplayed)
              {
                // The final true marks this event as a replacement, where the insert path sends
                // false.
                GameApp.Network?.OnItemEvent(((SceneObject)newWagon).GetLayer(), newWagon.GetKind(), newWagon.GetLevel(), context.Input.Tracks[0].GetHeadPosition().X, true);
              }
            }
          }
          // If neither path placed the wagon, the item keeps its state, parent and train.
          if (placed)
          {
            ((ShopItem)wagon).ApplyState(true);
            ((SceneNode)wagon).Parent = null;
            wagon.SetTrain(null);
            // A wagon bought from an activatable shop item starts working at once.
            if (wagon is ActivatableEntity)
            {
              newWagon.StartEngine();
            }
          }
        }
      }
      // Reached on every path, so each wake makes at most one placement attempt.
      SetAwake(false);
    }
  }
}
