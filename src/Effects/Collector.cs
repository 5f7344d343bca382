/*
 * An effect that damages a held creature once per wake and, on the owning side, credits the owning
 * worker when that damage leaves the creature dead. The creature and the owner object replicate
 * through two senders built in Initialize, which resolve references with base.FindById. Serialize
 * pushes both senders along with the slot sender.
 */
using Callbacks;
using Components;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Effects
{
  public sealed class Collector : Context, IScalable, Scripting.IUpdatable
  {
    private Sender pickupSender;

    private Sender ownerSender;

    private SceneObject owner;

    private Creature pickup;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(pickupSender, ownerSender, (Sender)Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      pickupSender = NetSerializers.CreateSender<Creature>(Priority.Medium, (ValueFactory<Creature>)((Context q) => ((Collector)q).pickup), (ItemHandler<Creature>)((Context q, Creature r) => ((Collector)q).pickup = r), base.FindById);
      ownerSender = NetSerializers.CreateSender<SceneObject>(Priority.Medium, (ValueFactory<SceneObject>)((Context q) => ((Collector)q).owner), (ItemHandler<SceneObject>)((Context q, SceneObject r) => ((Collector)q).owner = r), base.FindById);
    }

    public Collector(Creature q, SceneObject r)
      : base(Switch.On)
    {
      owner = r;
      pickup = q;
    }

    public int Scale()
    {
      return 0;
    }

    public void Resize(UpdateContext q)
    {
      if (pickup != null)
      {
        pickup.TakeDamage();
        Worker worker;
        // The two checks are independent, so one kill can count twice. Duck and Flamingo implement
        // both IInteractive and IHasEnabledState, so a dead one whose IsEnabled is true adds 1 to
        // KilledAnimals and 1 to KilledSnowmans.
        if (IsOwner && pickup.IsDead && ObjectLookup.TryCast<Worker, SceneObject>(owner, out worker) && pickup is IInteractive)
        {
          StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.KilledAnimals, StatisticsCategory.Add, 1f, worker, null);
        }
        if (IsOwner && pickup.IsDead && ObjectLookup.TryCast<Worker, SceneObject>(owner, out worker) && pickup is IHasEnabledState && ((IHasEnabledState)pickup).IsEnabled)
        {
          StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.KilledSnowmans, StatisticsCategory.Add, 1f, worker, null);
        }
      }
      // Runs whether or not pickup is set, so each wake applies damage at most once.
      SetAwake(false);
    }
  }
}
