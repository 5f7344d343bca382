/*
 * Offers the lobby's game modes as a selector whose entries depend on the constructor's two flags
 * and on GameContext settings. r drops the Quick, EndlessRouge, QuickVS and Sandbox entries. q, or
 * AllowTelemetry, adds TimeAttack and, when GetIsNewVersion holds, Halloween. The global
 * CrossEnabled flag forces both q and r on. Picking an entry reloads the lobby's savegame, and the
 * static lastSelectedIndex carries the choice from one instance to the next.
 */
using global::Screens;

namespace Callbacks
{
  public class GameModePicker : Gameplay.SelectorControl<GameEngine.GameMode>
  {
    protected Profiles.Sender ByteSync;
    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(ByteSync, selectionBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      ByteSync = LqFactory.Create<byte>(animationClock, delegate(Scripting.Context q)
      {
        return (byte) (int) ((GameModePicker) q).GetViewState();
      }, delegate(Scripting.Context q, byte r)
      {
        ((GameModePicker) q).SetVisibility((Contracts.Kind) r);
      });
    }

    public GameModePicker(bool q, bool r) : base(global::Protocols.Strings.Instance.GameMode, Scripting.Switch.On, false)
    {
      if (Statistics.GameApp.CrossEnabled)
      {
        // With both flags forced on, the list holds only TimeAttack and possibly Halloween.
        q = true;
        r = true;
      }
      if (!r)
      {
        items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.Quick, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.GameModeQuick)));
        items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.EndlessRouge, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.GameModeEndless)));
        items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.QuickVS, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.GameModeVersus)));
      }
      // The non-short-circuit | evaluates both operands. Either one is enough to add the
      // time-attack entries.
      if (global::Protocols.GameContext.AllowTelemetry | q)
      {
        items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.TimeAttack, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.TimeAttackMode)));
        if (global::Protocols.GameContext.GetCurrent().GetIsNewVersion())
          items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.Halloween, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.HalloweenMode)));
      }
      if (!r && global::Protocols.GameContext.GetCurrent().GetShowTimer())
        items.Add(new ItemSlot<GameEngine.GameMode>(GameEngine.GameMode.Sandbox, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Sandbox)));
      // The debug flag or r resets the selection to the first entry. Otherwise the remembered
      // index is reused: the initial 1 picks EndlessRouge from [Quick, EndlessRouge, QuickVS, …].
      if (global::Protocols.GameContext.GetCurrent().GetDebugModeFlag() | r)
        SelectIndex(0);
      else
        SelectIndex(lastSelectedIndex);
    }

    protected override void OnItemSelected()
    {
      LobbyScreen q;
      if (!global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out q))
        return;
      q.LoadSavegame(null);
    }

    protected override void Attach(int q)
    {
      base.Attach(q);
      // Recorded so the next GameModePicker opens on the same index.
      lastSelectedIndex = SelectedIndex();
    }

    private static int lastSelectedIndex = 1;
  }
}
