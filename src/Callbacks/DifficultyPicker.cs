/*
 * Offers the lobby's difficulty choices as a selector of Contracts.Mode values. The constructor
 * builds the list in a fixed order: an optional Option4 (kids) entry first, then Option0 to
 * Option2, then an optional Option3 entry. The static lastSelectedIndex carries the choice from
 * one instance to the next, and picking an entry reloads the savegame on the parent LobbyScreen.
 * Apply and Attach move the selection off the kids entry whenever the lobby's mode is not
 * EndlessRouge.
 */
using global::Screens;

namespace Callbacks
{
  public class DifficultyPicker : Gameplay.SelectorControl<Contracts.Mode>
  {
    protected Profiles.Sender ByteSync;
    private bool showKidsDifficulty;
    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(ByteSync, selectionBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      // The getter narrows the view state to a byte, so only values from 0 to 255 survive the
      // round trip to SetVisibility.
      ByteSync = LqFactory.Create<byte>(animationClock, delegate(Scripting.Context q)
      {
        return (byte) (int) ((DifficultyPicker) q).GetViewState();
      }, delegate(Scripting.Context q, byte r)
      {
        ((DifficultyPicker) q).SetVisibility((Contracts.Kind) r);
      });
    }

    public DifficultyPicker() : base(global::Protocols.Strings.Instance.DifficultyDescription, Scripting.Switch.On, false)
    {
      showKidsDifficulty = !global::Protocols.GameContext.EnableReplays && global::Protocols.GameContext.GetCurrent().GetAllowDrag();
      if (lastSelectedIndex < 0)
        lastSelectedIndex = showKidsDifficulty ? 2 : 1;
      if (showKidsDifficulty)
        items.Add(new ItemSlot<Contracts.Mode>(Contracts.Mode.Option4, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DifficultyKids)));
      items.Add(new ItemSlot<Contracts.Mode>(Contracts.Mode.Option0, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DifficultyLow)));
      items.Add(new ItemSlot<Contracts.Mode>(Contracts.Mode.Option1, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DifficultyMedium)));
      items.Add(new ItemSlot<Contracts.Mode>(Contracts.Mode.Option2, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DifficultyHard)));
      if (global::Protocols.GameContext.GetCurrent().GetShowScore())
        items.Add(new ItemSlot<Contracts.Mode>(Contracts.Mode.Option3, global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.DifficultyVeryHard)));
      // Restores the index that Attach recorded on an earlier instance, or the default set just
      // above.
      SelectIndex(lastSelectedIndex);
    }

    protected override void OnItemSelected()
    {
      LobbyScreen q;
      if (!global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out q))
        return;
      q.LoadSavegame(null);
    }

    public override void Apply(Statistics.UpdateContext q)
    {
      base.Apply(q);
      // Option4 can only sit at index 0, so stepping forward by one moves a kids selection to
      // Option0 when the lobby is not in EndlessRouge mode.
      if (SelectedValue() != Contracts.Mode.Option4 || !(Parent is LobbyScreen) || (Parent as LobbyScreen).GameMode() == GameEngine.GameMode.EndlessRouge)
        return;
      SelectIndex(SelectedIndex() + 1);
    }

    protected override void Attach(int q)
    {
      base.Attach(q);
      if (showKidsDifficulty)
      {
        // When the kids entry at index 0 is reached outside EndlessRouge mode, it is skipped in
        // both directions. If q equals the last index, the selection moves on to 1. If q equals 1,
        // it jumps to the last entry. For example, with five items and q = 4, the selection
        // becomes 1.
        if (SelectedIndex() == 0 && Parent is LobbyScreen && (Parent as LobbyScreen).GameMode() != GameEngine.GameMode.EndlessRouge)
        {
          if (q == items.Count - 1)
            SelectIndex(SelectedIndex() + 1);
          else if (q == 1)
            SelectIndex(items.Count - 1);
        }
        // Staying on the kids entry marks the lobby ready. When the selection is off it and q is
        // 0, the lobby is marked not ready.
        if (SelectedIndex() == 0)
        {
          if (Parent is LobbyScreen)
            (Parent as LobbyScreen).SetReady(true);
        }
        else if (q == 0 && Parent is LobbyScreen)
          (Parent as LobbyScreen).SetReady(false);
        selectionBinding.Remove(this);
      }
      // Saved to the static field so the next DifficultyPicker starts on the same index.
      lastSelectedIndex = SelectedIndex();
    }

    /// <summary>
    /// -1 marks "not chosen yet", and the constructor replaces it with the default for the current
    /// layout.
    /// </summary>
    private static int lastSelectedIndex = -1;
  }
}
