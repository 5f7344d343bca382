/*
 * Shows the lobby's floating title, and it has no synced fields of its own, so Serialize pushes
 * only the base position, world and parent notifiers and the slot.
 */
using global::Screens;
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
  public class LobbyMenu : Screens.FloatingTitle
  {
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public LobbyMenu() : base("MenuTitles_1/Lobby", Scripting.Switch.On, true, true, 1.5f)
    {
    }
  }
}
