/*
 * Extends Meteor with one extra sync channel for Direction. The channel is created in Initialize
 * after the base setup and is pushed first in Serialize, ahead of the inherited fields.
 */
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Discord;
using Layout;
using Profiles;
using Effects;
using Components;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wagons2
{
  public class OffsetWagon : Meteor
  {
    private Sender offsetSync;

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(this.offsetSync, this.heightBinding, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, this.Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      // The getter reads Direction, and the setter writes received values back into it.
      this.offsetSync = LqFactory.Create<Vector3>(Priority.Medium, (ValueFactory<Vector3>) (q => ((OffsetWagon) q).Direction), (ItemHandler<Vector3>) ((q, u) => ((OffsetWagon) q).Direction = u));
    }

    public OffsetWagon(Vector3 q, Vector3 u) : base(q, u)
    {
    }
  }

}
