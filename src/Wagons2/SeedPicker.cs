/*
 * Provides the lobby's editable seed field. The field shows a uint seed as a SaveCode string built
 * with the lobby's game mode and difficulty, which Apply keeps cached. TryEnterEdit saves the seed
 * and clears the text. OnEditEnded parses the typed code, either restoring the saved seed or
 * applying the code's seed, mode and difficulty to the lobby, and then reloads the savegame.
 * seedSync carries the seed, and copy and paste go through the clipboard. Replay mode hides the
 * field and blocks editing.
 */
using System;
using global::Screens;

namespace Wagons2
{
  public class SeedPicker : Gameplay.SeedInputPanel
  {
    protected Profiles.Sender PartSync;
    private GameEngine.GameMode currentGameMode;
    private Contracts.Mode currentDifficulty;
    private Profiles.Sender seedSync;
    private uint seed;
    private uint previousSeed;
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(PartSync, seedSync, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public uint GetSeed()
    {
      return seed;
    }

    public void SetSeed(uint q)
    {
      seed = q;
      seedSync.Remove(this);
      RefreshSeedText();
    }

    public override void Initialize()
    {
      base.Initialize();
      // Both directions go through GetSeed and SetSeed, so an incoming seed also refreshes the
      // shown text.
      seedSync = Callbacks.LqFactory.Create<uint>(Callbacks.Priority.Medium, delegate(Scripting.Context q)
      {
        return ((SeedPicker) q).GetSeed();
      }, delegate(Scripting.Context q, uint r)
      {
        ((SeedPicker) q).SetSeed(r);
      });
      PartSync = Callbacks.LqFactory.Create<byte>(animationClock, delegate(Scripting.Context q)
      {
        // PartSync narrows GetCurrentSeed to a byte, so only values from 0 to 255 survive the
        // round trip.
        return (byte) (int) ((SeedPicker) q).GetCurrentSeed();
      }, delegate(Scripting.Context q, byte r)
      {
        ((SeedPicker) q).SetCurrentSeed((Contracts.Kind) r);
      });
    }

    public SeedPicker() : base(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.Seed), Scripting.Switch.On)
    {
      System.Random random = new System.Random(Environment.TickCount);
      // A seed is drawn from the tick count so that a new field has a value before any edit.
      seed = global::Protocols.RandomHelpers.NextUInt32(random);
      RefreshSeedText();
      if (!global::Protocols.GameContext.EnableReplays)
        return;
      // In replay mode the text box gets a palette colour, and Apply hides the field.
      textBox.SetColor(Profiles.AssetLibrary.colorPalette[54].ToVector4());
    }

    public void RandomizeSeed(Contracts.Mode difficulty, GameEngine.GameMode gameMode)
    {
      System.Random random = new System.Random(Environment.TickCount);
      Layout.SaveCode code;
      // Seeds are drawn until the SaveCode for the given mode and difficulty reports
      // IsModeAvailable. The loop exits only on such a seed.
      do
      {
        seed = global::Protocols.RandomHelpers.NextUInt32(random);
        code = new Layout.SaveCode(seed, gameMode, difficulty);
      }
      while (!code.IsModeAvailable());
      seedSync.Remove(this);
      RefreshSeedText();
    }

    private void RefreshSeedText()
    {
      string str = new Layout.SaveCode(GetSeed(), currentGameMode, currentDifficulty).ToString();
      // The length of the current code becomes MaxLength, which OnEditEnded and IsValidSeed check
      // input against.
      MaxLength = str.Length;
      InputLabel.SetText(str);
      TypedText = str;
    }

    protected override void TryEnterEdit(Statistics.UpdateContext q, Gameplay.Worker r)
    {
      if (global::Protocols.GameContext.EnableReplays)
        return;
      if (!IsEditing())
      {
        previousSeed = GetSeed();
        // This runs only when entering edit mode, so calling it again during an edit keeps the
        // text typed so far.
        TypedText = string.Empty;
        // The "|" is shown after the empty input.
        InputLabel.SetText(TypedText + "|");
      }
      base.TryEnterEdit(q, r);
    }

    protected override void OnEditEnded()
    {
      LobbyScreen q;
      // Input shorter than the code restores the seed saved on entry. For example, with a
      // MaxLength of 8, 5 typed characters put the old seed back.
      if (TypedText.Length < MaxLength)
      {
        SetSeed(previousSeed);
        RefreshSeedText();
      }
      else
      {
        // Any extra characters beyond MaxLength are cut off before parsing.
        TypedText = TypedText.Substring(0, MaxLength);
        Layout.SaveCode code = Layout.SaveCode.FromCode(TypedText);
        // An unparsable code restores the saved seed and returns early, skipping the savegame
        // reload.
        if (code == null)
        {
          SetSeed(previousSeed);
          RefreshSeedText();
          return;
        }
        SetSeed(code.GetSeed());
        if (Parent is LobbyScreen)
        {
          LobbyScreen lobby = Parent as LobbyScreen;
          if (lobby.IsOfflineMode())
            code = new Layout.SaveCode(GetSeed(), (GameEngine.GameMode) (byte) 5, code.GetVariant());
          lobby.SetGameMode(code.GetGameMode());
          lobby.SetDifficulty(code.GetVariant());
        }
        RefreshSeedText();
        seedSync.Remove(this);
      }
      // Both the short-input path and the success path reach this point and reload the lobby's
      // savegame.
      if (!global::Support.ObjectLookup.TryCast<LobbyScreen, Scripting.IMovable>(Parent, out q))
        return;
      q.LoadSavegame(null);
    }

    public override void Apply(Statistics.UpdateContext q)
    {
      if (global::Protocols.GameContext.EnableReplays)
      {
        InputLabel.SetVisible(false);
        textBox.SetVisible(false);
      }
      else
      {
        base.Apply(q);
        if (!(Parent is LobbyScreen))
          return;
        LobbyScreen lobby = Parent as LobbyScreen;
        // The text is rebuilt only when the lobby's mode or difficulty changes, and the cached
        // values feed RefreshSeedText, IsValidSeed and CopySeed.
        if (lobby.GameMode() == currentGameMode && lobby.Difficulty() == currentDifficulty)
          return;
        currentGameMode = lobby.GameMode();
        currentDifficulty = lobby.Difficulty();
        RefreshSeedText();
      }
    }

    protected override bool IsValidSeed(string q)
    {
      string str = new Layout.SaveCode(GetSeed(), currentGameMode, currentDifficulty).ToString();
      // On top of the base check, the input must be exactly as long as the current code.
      if (base.IsValidSeed(q))
        return q.Length == str.Length;
      return false;
    }

    protected override void CopySeed()
    {
      string q = new Layout.SaveCode(GetSeed(), currentGameMode, currentDifficulty).ToString();
      bool flag = global::Statistics.GameApp.Telemetry.SetClipboardText(q, global::Protocols.SkinKind.Default);
      global::Protocols.Log.Write("Copy: " + q, global::Protocols.Log.LogLevel.Info);
      // The copy is logged either way, and a failure adds a second line.
      if (flag)
        return;
      global::Protocols.Log.Write("Couldn't copy seed to clipboard!", global::Protocols.Log.LogLevel.Info);
    }

    protected override void PasteSeed()
    {
      string str = global::Statistics.GameApp.Telemetry.GetClipboardText(global::Protocols.SkinKind.Default);
      // An invalid clipboard value leaves the seed as it is. RefreshSeedText still runs and resets
      // the typed text to the current code.
      if (IsValidSeed(str))
      {
        SetSeed(Layout.SaveCode.FromCode(str).GetSeed());
        global::Protocols.Log.Write("Paste: " + str, global::Protocols.Log.LogLevel.Info);
      }
      RefreshSeedText();
    }

    public bool HasStandPlayers(Statistics.UpdateContext q)
    {
      // Counts only workers whose IsLocal is true inside InputLabel.
      return InputLabel.GetWorkersInside(q.Input.GetUnits(), p => p.IsLocal).Count > 0;
    }
  }
}
