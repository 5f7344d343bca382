/*
 * Provides a toggle for playing the tutorial that starts on. Unlike the other lobby toggles it
 * serializes only stateBinding with the notifiers and does not set isPair.
 */
using Microsoft.Xna.Framework;

namespace Wagons2
{
  public class TutorialOption : Gameplay.ToggleButton
  {
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(stateBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public TutorialOption() : base(global::Protocols.Strings.Instance.PlayTutorial, true, null, Scripting.Switch.On, false)
    {
    }
  }
}
