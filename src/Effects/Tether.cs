/*
 * An effect that, on the owning side, attaches a creature to a worker or detaches it, once per
 * wake. Both references replicate by id through the senders built in Initialize.
 */
using Microsoft.Xna.Framework;

using Callbacks;
using Gameplay;
using Layout;
using Presentation;
using Profiles;
using Scripting;
using Statistics;

namespace Effects
{
  public class Tether : Context, IScalable, IUpdatable
  {
    private Sender hostSender;

    private Sender targetSender;

    private Creature host;

    private Worker target;

    public override void Initialize()
    {
      hostSender = NetSerializers.CreateSender<Creature>(Priority.Medium, (ValueFactory<Creature>)((Context q) => ((Tether)q).host), (ItemHandler<Creature>)((Context q, Creature r) => ((Tether)q).host = r), base.FindById);
      targetSender = NetSerializers.CreateSender<Worker>(Priority.Medium, (ValueFactory<Worker>)((Context q) => ((Tether)q).target), (ItemHandler<Worker>)((Context q, Worker r) => ((Tether)q).target = r), base.FindById);
      base.Initialize();
    }

    /// <summary>
    /// The worker comes first and the creature second, so host is taken from the second argument.
    /// </summary>
    public Tether(Worker q, Creature r)
      : base(Switch.On)
    {
      host = r;
      target = q;
    }

    public int Scale()
    {
      return 0;
    }

    public void Resize(UpdateContext q)
    {
      if (host != null && IsOwner)
      {
        // With a worker, the creature becomes its child at local position zero and so follows the
        // worker. With none, its parent is cleared while its world transform is kept.
        if (target == null)
        {
          host.ClearParentKeepingTransform();
        }
        else
        {
          ((SceneNode)host).Parent = (IMovable)target;
          ((SceneNode)host).Position2 = Vector3.Zero;
        }
      }
      SetAwake(false);
    }
  }
}
