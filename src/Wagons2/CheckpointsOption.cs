/*
 * Provides a paired lobby toggle for checkpoints. Before the base update, Apply forces it off
 * outside EndlessRouge and on in EndlessRouge with the Option4 difficulty. CanActivate allows
 * toggling only in EndlessRouge with any other difficulty. Turning it on or off reloads the
 * lobby's savegame.
 */
using global::Screens;
using Microsoft.Xna.Framework;

namespace Wagons2
{
  public class CheckpointsOption : Gameplay.ToggleButton
  {
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(toggleBinding, stateBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public CheckpointsOption(bool q) : base(global::Protocols.Strings.Instance.Checkpoints, q, null, Scripting.Switch.On, false)
    {
      isPair = true;
      SetOn(q);
    }

    protected override void OnActivated(Statistics.UpdateContext q)
    {
      LobbyScreen lobby;
      if (!global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out lobby))
        return;
      lobby.LoadSavegame(null);
    }

    protected override bool CanActivate(Statistics.UpdateContext q)
    {
      // With replays enabled the toggle can never be changed.
      if (global::Protocols.GameContext.EnableReplays)
        return false;
      LobbyScreen lobby;
      if (!global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out lobby))
        return true;
      if (lobby.GameMode() == GameEngine.GameMode.EndlessRouge)
        return lobby.Difficulty() != Contracts.Mode.Option4;
      return false;
    }

    public override void Apply(Statistics.UpdateContext q)
    {
      LobbyScreen lobby;
      if (global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out lobby))
      {
        // The state is forced before base.Apply runs, so the base update sees the value the mode
        // and difficulty allow.
        if (lobby.GameMode() != GameEngine.GameMode.EndlessRouge && IsOn())
          SetOn(false);
        else if (lobby.GameMode() == GameEngine.GameMode.EndlessRouge && lobby.Difficulty() == Contracts.Mode.Option4 && !IsOn())
          SetOn(true);
      }
      base.Apply(q);
    }
  }
}
