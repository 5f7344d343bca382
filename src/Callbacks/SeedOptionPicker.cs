/*
 * Offers ten seed values, all drawn from a System.Random seeded with seedTicks, so equal seedTicks
 * give equal lists. Each label is a SaveCode string that combines the seed with the lobby's
 * current game mode and difficulty. ticksSync carries seedTicks, and OnTicksChanged rebuilds the
 * list when a different value arrives. Apply relabels the entries when the parent lobby's mode or
 * difficulty changes.
 */
using Support;
using Layout;
using System;
using Microsoft.Xna.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Callbacks
{
  public class SeedOptionPicker : Gameplay.SelectorControl<uint>
  {
    private GameEngine.GameMode gameMode;
    private Contracts.Mode difficulty;
    private Profiles.Sender ticksSync;
    private int seedTicks;
    public override void Serialize(ref LqBuffer q)
    {
      q.PushAll(ticksSync, selectionBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      // The getter reads seedTicks and incoming values go to OnTicksChanged, so the seed list
      // itself never travels, only the number it is generated from.
      ticksSync = LqFactory.Create<int>(Priority.High, delegate(Scripting.Context q)
      {
        return ((SeedOptionPicker) q).seedTicks;
      }, new ItemHandler<int>(OnTicksChanged));
    }

    public SeedOptionPicker() : base(global::Protocols.Strings.Instance.Seed, Scripting.Switch.On, false)
    {
      seedTicks = Environment.TickCount;
      RebuildItems();
      SelectIndex(0);
    }

    private void RebuildItems()
    {
      items.Clear();
      // A seeded System.Random returns the same sequence for the same seed, which keeps the ten
      // values identical wherever seedTicks matches.
      System.Random random = new System.Random(seedTicks);
      int num = 10;
      for (int index = 0; index < num; ++index)
      {
        uint seed = global::Protocols.RandomHelpers.NextUInt32(random);
        // The empty labels are filled in by RefreshLabels straight after the loop.
        items.Add(new ItemSlot<uint>(seed, string.Empty));
      }
      RefreshLabels();
    }

    private void RefreshLabels()
    {
      foreach (ItemSlot<uint> slot in items)
        slot.Label = new SaveCode(slot.Value, gameMode, difficulty).ToString();
      RefreshSelectedItem();
    }

    public override void Apply(Statistics.UpdateContext q)
    {
      base.Apply(q);
      if (!(Parent is Screens.LobbyScreen))
        return;
      Screens.LobbyScreen lobby = Parent as Screens.LobbyScreen;
      // Relabelling happens only when the lobby's mode or difficulty differs from the cached pair.
      if (lobby.GameMode() == gameMode && lobby.Difficulty() == difficulty)
        return;
      gameMode = lobby.GameMode();
      difficulty = lobby.Difficulty();
      RefreshLabels();
    }

    private void OnTicksChanged(Scripting.Context q, int r)
    {
      SeedOptionPicker picker = q as SeedOptionPicker;
      // An unchanged value is ignored, because RebuildItems clears and recreates every entry.
      if (picker.seedTicks == r)
        return;
      picker.seedTicks = r;
      RebuildItems();
    }
  }
}
