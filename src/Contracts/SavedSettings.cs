/*
 * Keeps user settings as a string-to-string map that is read from and written to a plain text file
 * in GameApp.FileStorage. Typed getters parse the stored string and fall back to a default turned
 * into text. Each setter rewrites the whole file through Save. Load replaces the map from the
 * file, then applies the rumble setting and reloads the analytics block list. Lookups and setters
 * lower-case the key, while Load stores keys exactly as they appear in the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Discord;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Contracts
{
  public sealed class SavedSettings
  {
    private static string settingsFileName = "settings.txt";

    /// <summary>
    /// Keys are lower-cased before lookup, so "Rumble" and "rumble" find the same entry.
    /// </summary>
    public bool HasSetting(string key)
    {
      return this.settings.ContainsKey(key.ToLower());
    }

    public string GetSetting(string key, string defaultValue)
    {
      if (this.settings.ContainsKey(key.ToLower()))
      {
        return this.settings[key.ToLower()];
      }
      return defaultValue;
    }

    /// <summary>
    /// When the renderer reports enabled, the key gets the Lobby suffix and its own default. For
    /// example, "rumble" becomes "rumbleLobby", which GetSetting lower-cases to "rumblelobby".
    /// </summary>
    internal bool GetBoolForMode(string key, bool defaultValue, bool lobbyDefault)
    {
      if (GameContext.GetCurrent().GetRenderer().IsEnabled())
      {
        return this.GetBool(key + Lobby, lobbyDefault);
      }
      return this.GetBool(key, defaultValue);
    }

    internal int GetIntForMode(string key, int defaultValue, int lobbyDefault)
    {
      if (GameContext.GetCurrent().GetRenderer().IsEnabled())
      {
        return this.GetInt(key + Lobby, lobbyDefault);
      }
      return this.GetInt(key, defaultValue);
    }

    /// <summary>
    /// Every set rewrites the whole file through Save, so ten sets in a row mean ten writes.
    /// </summary>
    public void SetSetting(string key, string value)
    {
      settings[key.ToLower()] = value;
      this.Save();
    }

    /// <summary>
    /// A missing key parses the default's "True" or "False". A stored value that is not a boolean
    /// word makes Boolean.Parse throw FormatException.
    /// </summary>
    public bool GetBool(string key, bool defaultValue)
    {
      return Boolean.Parse(this.GetSetting(key, defaultValue.ToString()));
    }

    public void SetBool(string key, bool value)
    {
      this.SetSetting(key, value.ToString());
    }

    /// <summary>
    /// A stored value that is not an integer throws FormatException. A missing key returns
    /// defaultValue after a round trip through its string form.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
      return Int32.Parse(this.GetSetting(key, defaultValue.ToString()));
    }

    public void SetInt(string key, int value)
    {
      this.SetSetting(key, value.ToString());
    }

    /// <summary>
    /// Returns false and leaves the map empty when no storage is set or the file does not exist.
    /// Reads block on the storage tasks through Result.
    /// </summary>
    public bool Load()
    {
      Console.WriteLine("SavedSettings.Load() called.");
      settings.Clear();
      IStorage storage;
      if ((storage = GameApp.FileStorage) != null && storage.Exists(settingsFileName).Result)
      {
        using (StringReader reader = new StringReader(storage.ReadText(settingsFileName).Result))
        {
          string line;
          while ((line = reader.ReadLine()) != null)
          {
            // Lines that start with "#" are comments and are skipped.
            if (!line.StartsWith("#"))
            {
              // The separator is the first tab, or the first space if the line has no tab. For
              // example, "quality\t2" gives key "quality" and value "2", and a tab-separated value
              // may contain spaces. A line with neither, including an empty line, is logged and
              // skipped.
              int separator = line.IndexOf('\t');
              if (separator < 0)
              {
                separator = line.IndexOf(" ");
                if (separator < 0)
                {
                  Log.Write("Invalid line in config: " + line, Log.LogLevel.Error);
                  continue;
                }
              }
              string key = line.Substring(0, separator);
              string value = line.Substring(separator + 1);
              // If a key appears on several lines, the value from the last line wins.
              settings[key] = value;
            }
          }
        }
        // Runs only after a successful read, so rumble and the block list are not applied when the
        // file is missing.
        this.ApplyRumbleSetting();
        Console.WriteLine("SavedSettings.Load() returning true.");
        Analytics.LoadBlockList();
        return true;
      }
      Console.WriteLine("SavedSettings.Load() returning false.");
      return false;
    }

    private void ApplyRumbleSetting()
    {
      GamePadController.SetEnabled(this.GetBool(Rumble, true));
    }


    /// <summary>
    /// Writes key, tab and value for each entry, with CRLF line endings. Load tries the tab
    /// separator first, so a saved file reads back the same.
    /// </summary>
    private StringBuilder BuildText()
    {
      StringBuilder text = new StringBuilder();
      foreach (KeyValuePair<string, string> entry in settings)
      {
        text.Append(entry.Key);
        text.Append("\t");
        text.Append(entry.Value);
        text.Append("\r\n");
      }
      return text;
    }

    /// <summary>
    /// Does nothing when there is no storage, so settings changed then stay in memory only.
    /// </summary>
    public void Save()
    {
      if (GameApp.FileStorage == null)
      {
        return;
      }
      string text = this.BuildText().ToString();
      GameApp.FileStorage.WriteText(settingsFileName, text);
    }

    public const string PlayStationOnly = "PlayStationOnly";

    public const string ReplayFavorites = "ReplayFavorites";

    public const string WindowMode = "windowmode";

    public const string ResolutionWidth = "resolutionwidth";

    public const string ResolutionHeight = "resolutionheight";

    public const string Quality = "quality";

    public const string Shadows = "shadows";

    public const string Fullscreen = "fullscreen";

    public const string Rumble = "rumble";

    public const string SoundVolume = "soundvolume";

    public const string MusicVolume = "musicvolume";

    public const string AtmosphereVolume = "atmospherevolume";

    public const string TutorialPlayed = "tutorialPlayed";

    public const string QuickIntroduction = "quickIntroduction";

    public const string PvPIntroduction = "PvPIntroduction";

    public const string EndlessIntroductionBeta = "EndlessIntroductionBeta";

    public const string ShopIntroduction = "ShopIntroduction";

    public const string BotIntroduction = "BotIntroduction";

    public const string SandboxIntroduction = "SandboxIntroduction";

    public const string ForceIntroduction = "ForceIntroduction";

    public const string OptinUploadQuestionV3 = "OptinUploadQuestionV3";

    public const string PreferredOnlineRegion = "PreferredOnlineRegion";

    public const string SombreroEnable = "SombreroEnable";

    public const string EnablePingView = "EnablePingView";

    public const string SteamNameDisplay = "SteamNameDisplay";

    /// <summary>
    /// A suffix appended by GetBoolForMode and GetIntForMode, not a key on its own.
    /// </summary>
    public const string Lobby = "Lobby";

    public const string SupporterWagon = "SupporterWagon";

    public const string AnonymizeLeaderboard = "AnonymizeLeaderboard";

    public const string EnableTelemetry = "EnableTelemetry";

    public const string EnableMotionSicknessMode = "EnableMotionSicknessMode";

    public const string EnableColorBlindnessMode = "EnableColorBlindnessMode";

    public const string TaskbarOffsetX = "TaskbarOffsetX";

    public const string PlayerOffsetX = "PlayerOffsetX";

    public const string PlayerOffsetY = "PlayerOffsetY";

    public const string Taipei = "taipei";

    public const string EnableCross = "enable_cross";

    public const string UnderwaterNews = "underwaterNews";

    public const string EnableBot = "enableBot";

    public const string DisableEnemiesOnKidsDifficulty = "disableEnemiesOnKidsDifficulty";

    public const string TimeIntroduction = "timeIntroduction";

    public const string HideTaskbar = "hideTaskbar";

    public const string HideSpeechbubbles = "hideSpeechbubbles";

    public const string ReplayFps = "replayfps";

    public const string ShownDiscordMessage = "shownDiscordMessage";

    public const string MinimapOrientation = "MinimapOrientation";

    public const string MinimapSize = "MinimapSize";

    public const string UnderwaterVision = "UnderwaterVision";

    public const string HideSessionId = "HideSessionId";

    public const string PreventJoinOutsideOfShop = "PreventJoinOutsideOfShop";

    public const string DisableAnnouncement = "DisableAnnouncement";

    public const string ThemedMenuEnabled = "ThemedMenuEnabled";

    /// <summary>
    /// Built with DelegateEqualityComparer&lt;string&gt;.Default(). Entries from Load and entries
    /// from the setters share this one map.
    /// </summary>
    private Dictionary<string, string> settings = new Dictionary<string, string>(DelegateEqualityComparer<string>.Default());
  }
}
