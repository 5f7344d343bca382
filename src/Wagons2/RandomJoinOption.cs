/*
 * Provides a paired lobby toggle for letting random players join. Its starting state comes from
 * the constructor argument, which is also applied through SetOn, and it serializes both the toggle
 * and state bindings.
 */
using Microsoft.Xna.Framework;

namespace Wagons2
{
  public class RandomJoinOption : Gameplay.ToggleButton
  {
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(toggleBinding, stateBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public RandomJoinOption(bool q) : base(global::Protocols.Strings.Instance.AllowRandomPlayersToJoin, q, null, Scripting.Switch.On, false)
    {
      isPair = true;
      SetOn(q);
    }
  }
}
