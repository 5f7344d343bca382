/*
 * A small ground creature that shows either a duck model or a snowman model. It starts hidden,
 * with a random heading shifted by a quarter turn, and its position stays at Z = 0. When it gets a
 * parent, InputPulse.TryPulse on the parent's world position picks the model. IsEnabled reports
 * the snowman choice, which Collector reads when counting kills.
 */
using Microsoft.Xna.Framework;

using Callbacks;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Support;

namespace Wagons2
{
  public class Duck : Creature, IFloating, IInteractive, IHasEnabledState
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
        renderState = base.GetPrimaryService().LoadModel("Ducky_1");
      }
    }

    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
    }

    private void Setup()
    {
      renderState = base.GetPrimaryService().LoadModel("Ducky_1");
      Hidden = true;
      rotation.Z = base.GetPrimaryService().NextAngle();
      // Example: 1.0 becomes 1.0 − 1.5708 = −0.5708, and −3.1416 becomes −1.5708. Values strictly
      // between −π and 0 are kept.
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

    public Duck()
      : base(0f, 0.5f, 0f, new Shape(0.1f))
    {
      Setup();
    }

    /// <summary>
    /// Returns position, and the setter writes position with Z forced to 0, so the duck stays
    /// flat on the ground.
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

    protected override void OnParentChanged(IMovable q)
    {
      base.OnParentChanged(q);
      // Only a new parent re-picks the model; detaching keeps the current one.
      if (q != null)
      {
        ApplyState(InputPulse.TryPulse(q.WorldPosition, true));
      }
    }
  }
}
