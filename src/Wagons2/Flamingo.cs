/*
 * A ground creature that shows a flamingo or a snowman model, picked by InputPulse.TryPulse at the
 * parent's world position whenever it gains a parent. IsEnabled exposes the snowman choice. It
 * starts hidden with an adjusted random heading, and its update is skipped in the zoom area.
 */
using Microsoft.Xna.Framework;

using Callbacks;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;

namespace Wagons2
{
  public class Flamingo : Creature, IInteractive, IHasEnabledState
  {
    private bool isSnowman;

    public bool IsEnabled
    {
      get { return isSnowman; }
    }

    public void ApplyState(bool q)
    {
      isSnowman = q;
      if (isSnowman)
      {
        renderState = base.GetPrimaryService().LoadModel("Snowman_1");
      }
      else
      {
        renderState = base.GetPrimaryService().LoadModel("Flamingo_1");
      }
    }

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
    }

    /// <summary>
    /// Every write zeroes Z, so the flamingo stays on the ground plane whatever height it is given.
    /// </summary>
    public override Vector3 Position2
    {
      get { return position; }
      set
      {
        position = value;
        position.Z = 0f;
        InvalidateMatrix();
      }
    }

    private void Setup()
    {
      renderState = base.GetPrimaryService().LoadModel("Flamingo_1");
      Hidden = true;
      rotation.Z = base.GetPrimaryService().NextAngle();
      // This is the same quarter-turn adjustment as in Duck. A heading at or below −π gains π/2,
      // and a heading of 0 or more loses π/2.
      if (rotation.Z <= -3.141592653589793)
      {
        rotation.Z += 1.5707964f;
      }
      else if (rotation.Z >= 0f)
      {
        rotation.Z -= 1.5707964f;
      }
      InvalidateMatrix();
    }

    public Flamingo()
      : base(0f, 0.5f, 0f, new Shape(0.1f))
    {
      Setup();
    }

    protected override void OnParentChanged(IMovable q)
    {
      base.OnParentChanged(q);
      if (q != null)
      {
        ApplyState(InputPulse.TryPulse(q.WorldPosition, true));
      }
    }

    public override void Attach(UpdateContext q)
    {
      // Only the zoom area stops the update; unlike Cow, having a parent does not.
      if (base.IsInZoomArea)
      {
        return;
      }
      base.Attach(q);
    }
  }
}
