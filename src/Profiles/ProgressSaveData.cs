/*
 * Holds a player's saved progress: integer levels per item kind, float statistics per statistics
 * type, unlocked achievements, hashed flags, blocked game ids and seen ids. Changes mark the data
 * dirty, and Update saves it once the autosave countdown expires. SaveProgress serializes through
 * Write into a fixed buffer and encrypts it with DES. LoadProgress reverses this through Read,
 * which handles save versions 1 to 5. The level and progress getters derive their values from
 * three float scores and from the tracked item levels, checked against the lists built by the
 * static members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using App.Contracts;
using Callbacks;
using Contracts;
using Gameplay;
using Protocols;
using Statistics;

namespace Profiles
{
  public class ProgressSaveData : Protocols.ISerializable, IStatisticsStore
  {
    private bool isDirty;

    public IntKeyedMap<int> intStatistics;

    private Countdown autoSaveTimer;

    public HashSet<Kind> unlockedAchievements;

    /// <summary>
    /// Matches the literal 6 used as the lowest level in GetLevel and in the level arithmetic
    /// below.
    /// </summary>
    public const int BaseLevel = 6;

    /// <summary>
    /// Equals the progress a fresh profile starts with: achievement Option1 plus Crafting, Tank and
    /// Box at level 0, each worth one point in GetTotalProgress. The literal 4 in
    /// GetOverallProgress uses the same count.
    /// </summary>
    public const int BaseProgressPoints = 4;

    /// <summary>
    /// The same number that Write puts first; Read branches on it.
    /// </summary>
    private const int SaveVersion = 5;

    private IntKeyedMap<float> floatStatistics;

    private byte[] saveBuffer;

    private static string saveFileName;

    /// <summary>
    /// A static DES key and IV shared by Encrypt, Decrypt and DecryptBase64, set in the static
    /// constructor.
    /// </summary>
    private static byte[] desIv;

    private static byte[] desKey;

    /// <summary>
    /// One mebibyte, the size of saveBuffer. The serialized save must fit in it, because a
    /// MemoryStream over a fixed array cannot grow.
    /// </summary>
    private const int SaveBufferSize = 1048576;

    private HashSet<string> flags;

    private HashSet<long> blockedGameIds;

    public HashSet<int> seenIds;

    public static List<Kind> ownedAchievements;

    /// <summary>
    /// Runs once, when the type is first used, so the optional achievements reflect the context
    /// settings at that moment only.
    /// </summary>
    static ProgressSaveData()
    {
      desKey = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
      desIv = new byte[] { 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
      saveFileName = "SaveGames/progress.sav";
      ownedAchievements = new List<Kind>()
      {
        Kind.Option1,
        Kind.Option2,
        Kind.Option3,
        Kind.Option4,
        Kind.Option5,
      };
      if (GameContext.GetCurrent().GetAllowTrades())
      {
        ownedAchievements.Add(Kind.Option7);
      }
      if (GameContext.AllowTelemetry)
      {
        ownedAchievements.Add(Kind.Option6);
      }
      if (GameContext.GetCurrent().GetShowCredits())
      {
        ownedAchievements.Add(Kind.Option8);
      }
    }

    /// <summary>
    /// Builds a new list on each call: thirteen fixed kinds, plus SlotMachine and Buff when their
    /// context checks pass.
    /// </summary>
    public static List<ItemKind> GetTrackedStatistics()
    {
      List<ItemKind> kinds = new List<ItemKind>
      {
        ItemKind.Crafting,
		ItemKind.Dynamite,
		ItemKind.Tank,
		ItemKind.Ghost,
		ItemKind.Supercharger,
		ItemKind.Compass,
		ItemKind.Light,
		ItemKind.Box,
		ItemKind.Milk,
		ItemKind.Transformer,
		ItemKind.Brake,
		ItemKind.Collector,
		ItemKind.Mine
      };
      if (GameContext.GetUseDebugCamera())
      {
        kinds.Add(ItemKind.SlotMachine);
      }
      if (GameContext.GetCurrent().GetAllowMods())
      {
        kinds.Add(ItemKind.Buff);
      }
      return kinds;
    }

    private int GetPrimaryScore()
    {
      return (int)this.GetStatisticValue(GameEngine.StatisticsType.StationReachedQuick);
    }

    private int GetSecondaryScore()
    {
      return (int)this.GetStatisticValue(GameEngine.StatisticsType.StationReachedVersus);
    }

    private int GetTertiaryScore()
    {
      return (int)this.GetStatisticValue(GameEngine.StatisticsType.StationReachedEndless);
    }

    public ProgressSaveData()
    {
      this.intStatistics = new IntKeyedMap<int>();
      this.unlockedAchievements = new HashSet<Kind>();
      this.autoSaveTimer = new Countdown(40f, Priority.Low, null, false);
      this.floatStatistics = new IntKeyedMap<float>();
      this.saveBuffer = new byte[1048576];
      this.flags = new HashSet<string>();
      this.blockedGameIds = new HashSet<long>();
      this.seenIds = new HashSet<int>();
      // A new profile starts with Option1 unlocked and Crafting, Tank and Box at level 0. It is
      // marked dirty so the first autosave writes it.
      this.unlockedAchievements.Add(Kind.Option1);
      this.intStatistics[(int)ItemKind.Crafting] = 0;
      this.intStatistics[(int)ItemKind.Tank] = 0;
      this.intStatistics[(int)ItemKind.Box] = 0;
      this.isDirty = true;
      this.autoSaveTimer.Start();
    }

    /// <summary>
    /// Flags are stored as the result of FileStorage.Describe on the name, not as the name itself.
    /// Any exception, such as a NullReferenceException when no storage is set, is logged at Info
    /// level and reads as false.
    /// </summary>
    public bool HasFlag(string name)
    {
      try
      {
        string hash = GameApp.FileStorage.Describe(name);
        return this.flags.Contains(hash);
      }
      catch (Exception ex)
      {
        Log.Write(ex.ToString(), Log.LogLevel.Info);
      }
      return false;
    }

    /// <summary>
    /// Returns true unless the game id is in blockedGameIds.
    /// </summary>
    public bool CanUseHash(LoadOptions options)
    {
      try
      {
        return !this.blockedGameIds.Contains(options.UniqueGameId);
      }
      catch (Exception ex)
      {
        Log.Write(ex.ToString(), Log.LogLevel.Info);
      }
      return false;
    }

    /// <summary>
    /// Refuses to add while the game id is blocked. Adding a hash that is already present still
    /// returns true.
    /// </summary>
    public bool TryAddFlag(LoadOptions options, string name)
    {
      try
      {
        string hash = GameApp.FileStorage.Describe(name);
        if (this.blockedGameIds.Contains(options.UniqueGameId))
        {
          return false;
        }
        this.flags.Add(hash);
        return true;
      }
      catch (Exception ex)
      {
        Log.Write(ex.ToString(), Log.LogLevel.Info);
      }
      return false;
    }

    /// <summary>
    /// If the flag is present it is removed; otherwise the game id is blocked and no flag is added.
    /// Both branches return true, so only an exception gives false.
    /// </summary>
    public bool ToggleFlag(LoadOptions options, string name)
    {
      try
      {
        string hash = GameApp.FileStorage.Describe(name);
        if (this.flags.Contains(hash))
        {
          this.flags.Remove(hash);
        }
        else
        {
          this.blockedGameIds.Add(options.UniqueGameId);
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Write(ex.ToString(), Log.LogLevel.Info);
      }
      return false;
    }

    /// <summary>
    /// A type with no stored value reads as 0.
    /// </summary>
    public float GetStatisticValue(GameEngine.StatisticsType type)
    {
      float result = 0f;
      this.floatStatistics.TryGetValue((int)type, out result);
      return result;
    }

    /// <summary>
    /// Adds to the stored value, with an absent type starting at 0: adding 2 to a stored 3 stores
    /// 5.
    /// </summary>
    public void AddStatistic(GameEngine.StatisticsType type, float amount)
    {
      float current = 0f;
      this.floatStatistics.TryGetValue((int)type, out current);
      this.floatStatistics[(int)type] = amount + current;
      this.isDirty = true;
    }

    public void SetStatistic(GameEngine.StatisticsType type, float value)
    {
      this.floatStatistics[(int)type] = value;
      this.isDirty = true;
    }

    /// <summary>
    /// Keeps the larger value, so 4 against a stored 7 keeps 7. The data is marked dirty even when
    /// nothing changed.
    /// </summary>
    public void SetStatisticIfHigher(GameEngine.StatisticsType type, float value)
    {
      float current = 0f;
      this.floatStatistics.TryGetValue((int)type, out current);
      if (value > current)
      {
        this.floatStatistics[(int)type] = value;
      }
      this.isDirty = true;
    }

    /// <summary>
    /// DES.Create defaults to CBC mode with PKCS7 padding, so the output is the input length
    /// rounded up to the next multiple of 8. For example, 13 bytes become 16, and 16 bytes become
    /// 24.
    /// </summary>
    private static byte[] Encrypt(byte[] data, int length, out int resultLength)
    {
      ICryptoTransform cryptoTransform = DES.Create().CreateEncryptor(desKey, desIv);
      byte[] input = data;
      byte[] output = cryptoTransform.TransformFinalBlock(input, 0, length);
      resultLength = output.Length;
      return output;
    }

    /// <summary>
    /// Strips the padding, so resultLength is the serialized length. A wrong length or corrupt data
    /// throws CryptographicException, which LoadProgress catches.
    /// </summary>
    private static byte[] Decrypt(byte[] data, int length, out int resultLength)
    {
      ICryptoTransform cryptoTransform = DES.Create().CreateDecryptor(desKey, desIv);
      byte[] input = data;
      byte[] output = cryptoTransform.TransformFinalBlock(input, 0, length);
      resultLength = output.Length;
      return output;
    }

    /// <summary>
    /// Decodes the Base64 text first, then decrypts with the same key and IV.
    /// </summary>
    private static byte[] DecryptBase64(string text)
    {
      ICryptoTransform cryptoTransform = DES.Create().CreateDecryptor(desKey, desIv);
      byte[] input = Convert.FromBase64String(text);
      return cryptoTransform.TransformFinalBlock(input, 0, input.Length);
    }

    /// <summary>
    /// Saves only when the data is dirty and the countdown has expired, then restarts the
    /// countdown. A clean profile is never written here, however long the countdown has run.
    /// </summary>
    public void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
      this.autoSaveTimer.Update(gameTime);
      if (this.isDirty && this.autoSaveTimer.IsExpired)
      {
        this.SaveProgress();
        this.autoSaveTimer.Start();
      }
    }

    public void ResetAutoSaveTimer()
    {
      this.autoSaveTimer.Reset(true);
    }

    /// <summary>
    /// Restores the constructor's defaults but keeps flags, blocked game ids and seen ids, then
    /// writes the result immediately.
    /// </summary>
    public void ResetProgress()
    {
      this.unlockedAchievements.Clear();
      this.intStatistics.Clear();
      this.floatStatistics.Clear();
      this.unlockedAchievements.Add(Kind.Option1);
      this.intStatistics[(int)ItemKind.Crafting] = 0;
      this.intStatistics[(int)ItemKind.Tank] = 0;
      this.intStatistics[(int)ItemKind.Box] = 0;
      this.isDirty = false;
      this.SaveProgress();
      this.autoSaveTimer.Start();
    }

    public bool LoadProgress()
    {
      // In this state progress is granted rather than read. Every owned achievement is unlocked
      // and every tracked kind is set to level 2. Storage is not touched, and SaveProgress skips
      // writing in this state too.
      if (GameContext.GetCurrent().GetIsPaused())
      {
        foreach (Kind achievement in ProgressSaveData.ownedAchievements)
        {
          this.unlockedAchievements.Add(achievement);
        }
        foreach (ItemKind kind in ProgressSaveData.GetTrackedStatistics())
        {
          this.intStatistics[(int)kind] = 2;
        }
        this.isDirty = false;
        return true;
      }
      IStorage storage;
      if ((storage = GameApp.FileStorage) != null && storage.Exists(saveFileName).Result)
      {
        try
        {
          int decryptedLength = 0;
          // ReadFileInto fills saveBuffer and returns the byte count, which limits how much
          // Decrypt reads.
          using (MemoryStream memoryStream = new MemoryStream(ProgressSaveData.Decrypt(this.saveBuffer, storage.ReadFileInto(saveFileName, this.saveBuffer), out decryptedLength)))
          {
            using (BinaryReader binaryReader = new BinaryReader(memoryStream))
            {
              this.Read(binaryReader);
              this.isDirty = false;
            }
          }
          return true;
        }
        catch (Exception ex)
        {
          Log.Write(ex.ToString(), Log.LogLevel.Error);
          // When decryption or parsing fails and GameApp.AllowPause is set, the file is read again
          // as Base64 text of encrypted data. The method returns false even when this second read
          // succeeds. Any entries Read stored before the first failure stay in the maps.
          try
          {
            if (GameApp.AllowPause)
            {
              Log.Write("Migrate old save data", Log.LogLevel.Info);
              byte[] oldData = ProgressSaveData.DecryptBase64(storage.ReadText(saveFileName).Result);
              if (oldData != null)
              {
                using (MemoryStream memoryStream2 = new MemoryStream(oldData))
                {
                  using (BinaryReader binaryReader2 = new BinaryReader(memoryStream2))
                  {
                    this.Read(binaryReader2);
                    this.isDirty = false;
                  }
                }
              }
            }
          }
          catch (Exception ex2)
          {
            Log.Write(ex2.ToString(), Log.LogLevel.Error);
          }
          return false;
        }
      }
      return false;
    }

    public void SaveProgress()
    {
      if (GameContext.GetCurrent().GetIsPaused() || GameApp.FileStorage == null)
      {
        return;
      }
      byte[] encrypted;
      int encryptedLength = 0;
      // A MemoryStream over the existing array writes in place and cannot grow past the buffer's 1
      // MiB.
      using (MemoryStream memoryStream = new MemoryStream(this.saveBuffer))
      {
        using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
        {
          this.Write(binaryWriter);
          binaryWriter.Flush();
          memoryStream.Flush();
          // Position after writing equals the serialized length, so only that prefix of the buffer
          // is encrypted.
          encrypted = ProgressSaveData.Encrypt(this.saveBuffer, (int)memoryStream.Position, out encryptedLength);
        }
      }
      using (MemoryStream memoryStream2 = new MemoryStream(encrypted))
      {
        memoryStream2.SetLength((long)encryptedLength);
        // Writes the whole encrypted array, whose length equals encryptedLength.
        GameApp.FileStorage.WriteBytes(ProgressSaveData.saveFileName, encrypted, 0, encrypted.Length);
      }
      this.isDirty = false;
    }

    /// <summary>
    /// Field order must match Read exactly. The leading 5 is the save version; new fields go at
    /// the end with a higher version.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
      writer.Write(5);
      writer.Write(this.intStatistics.GetCount());
      using (IntKeyedMap<int>.Enumerator2 intEnumerator = this.intStatistics.GetEnumerator2())
      {
        while (intEnumerator.MoveNext())
        {
          KeyValuePair<int, int> entry = intEnumerator.Current;
          // Item keys are cut to one byte here and read back as one byte, so item kinds must stay
          // below 256.
          writer.Write((byte)entry.Key);
          writer.Write(entry.Value);
        }
      }
      writer.Write(this.unlockedAchievements.Count);
      foreach (Kind achievement in this.unlockedAchievements)
      {
        writer.Write((byte)achievement);
      }
      int count = this.floatStatistics.GetCount();
      writer.Write(count);
      using (IntKeyedMap<float>.Enumerator2 floatEnumerator = this.floatStatistics.GetEnumerator2())
      {
        while (floatEnumerator.MoveNext())
        {
          KeyValuePair<int, float> statistic = floatEnumerator.Current;
          // Unlike item keys, float statistic keys are written as four-byte ints.
          writer.Write(statistic.Key);
          NetSerializers.WriteFloatBits(writer, this.floatStatistics[statistic.Key]);
        }
      }
      count = this.flags.Count;
      writer.Write(count);
      foreach (string flag in this.flags)
      {
        // BinaryWriter prefixes each string with its length, which ReadString uses to read it
        // back.
        writer.Write(flag);
      }
      count = this.blockedGameIds.Count;
      writer.Write(count);
      foreach (long gameId in this.blockedGameIds)
      {
        writer.Write(gameId);
      }
      count = this.seenIds.Count;
      writer.Write(count);
      foreach (int seenId in this.seenIds)
      {
        writer.Write(seenId);
      }
    }

    /// <summary>
    /// Only float statistics and flags are cleared. Int statistics, achievements, blocked ids and
    /// seen ids are merged into what is already in memory, so the constructor defaults survive a
    /// load.
    /// </summary>
    public void Read(BinaryReader reader)
    {
      this.floatStatistics.Clear();
      this.flags.Clear();
      int version = reader.ReadInt32();
      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        ItemKind key = (ItemKind)reader.ReadByte();
        int value = reader.ReadInt32();
        this.intStatistics[(int)key] = value;
      }
      // Saves of version 2 or lower carry three extra ints after the item levels. They are stored
      // under float keys 107, 109 and 108, in the order they are read. Version 2 also holds
      // achievements, so both branches run for it.
      if (version <= 2)
      {
        int legacyFirst = reader.ReadInt32();
        int legacySecond = reader.ReadInt32();
        int legacyThird = reader.ReadInt32();
        this.floatStatistics[109] = (float)legacySecond;
        this.floatStatistics[108] = (float)legacyThird;
        this.floatStatistics[107] = (float)legacyFirst;
      }
      if (version >= 2)
      {
        count = reader.ReadInt32();
        for (int j = 0; j < count; j++)
        {
          Kind achievement = (Kind)reader.ReadByte();
          this.unlockedAchievements.Add(achievement);
        }
      }
      // Each block exists only from its version onward. A version 3 file ends after the float
      // statistics, which leaves flags empty and blocked and seen ids as they were.
      if (version >= 3)
      {
        count = reader.ReadInt32();
        for (int k = 0; k < count; k++)
        {
          GameEngine.StatisticsType statisticType = (GameEngine.StatisticsType)reader.ReadInt32();
          float statisticValue = reader.ReadSingle();
          this.floatStatistics[(int)statisticType] = statisticValue;
        }
      }
      if (version >= 4)
      {
        count = reader.ReadInt32();
        for (int l = 0; l < count; l++)
        {
          string flag = reader.ReadString();
          this.flags.Add(flag);
        }
        count = reader.ReadInt32();
        for (int m = 0; m < count; m++)
        {
          long gameId = reader.ReadInt64();
          this.blockedGameIds.Add(gameId);
        }
      }
      if (version >= 5)
      {
        count = reader.ReadInt32();
        for (int n = 0; n < count; n++)
        {
          int seenId = reader.ReadInt32();
          this.seenIds.Add(seenId);
        }
      }
    }

    /// <summary>
    /// Keeps the higher level: a stored 3 with value 2 stays 3, and a missing kind takes the value.
    /// Marks the data dirty either way.
    /// </summary>
    public void UpdateStatistic(ItemKind kind, int value)
    {
      if (this.intStatistics.ContainsKey((int)kind))
      {
        if (this.intStatistics[(int)kind] < value)
        {
          this.intStatistics[(int)kind] = value;
        }
      }
      else
      {
        this.intStatistics[(int)kind] = value;
      }
      this.isDirty = true;
    }

    /// <summary>
    /// True only above the base level, when the total sits exactly on the current level's
    /// threshold. For example, a total of 6 gives level 9, with 4 points remaining out of 4.
    /// </summary>
    public bool CanLevelUp()
    {
      return this.GetLevel() - 6 > 0 && this.GetRemainingPoints() == this.GetPointsForLevel();
    }

    /// <summary>
    /// With replays enabled the level is fixed at 6; when GetIsPaused is true it is unlockedCount.
    /// </summary>
    public int GetLevel()
    {
      int result;
      if (GameContext.EnableReplays)
      {
        result = 6;
      }
      else if (GameContext.GetCurrent().GetIsPaused())
      {
        result = AssetLibrary.unlockedCount;
      }
      else
      {
        int total = this.GetPrimaryScore() + this.GetSecondaryScore() + this.GetTertiaryScore();
        if (total < 0)
        {
          total = 0;
        }
        // Inverts the triangular count n(n+1)/2 = total. A total of 10 gives sqrt(20.25) = 4.5, an
        // offset of 4 and level 10. A total of 9 gives about 3.77, which truncates to 3, so level
        // 9.
        float levelOffset = -0.5f + (float)Math.Sqrt((double)(0.25f + 2 * total));
        int level = 6 + (int)levelOffset;
        // The cap is checked first, so if unlockedCount is below 6 the result is unlockedCount.
        if (level > AssetLibrary.unlockedCount)
        {
          level = AssetLibrary.unlockedCount;
        }
        else if (level < 6)
        {
          level = 6;
        }
        result = level;
      }
      return result;
    }

    public int GetMaxLevel()
    {
      return AssetLibrary.unlockedCount;
    }

    public int GetRemainingPoints()
    {
      int result;
      if (GameContext.GetCurrent().GetIsPaused())
      {
        result = 0;
      }
      else
      {
        int total = this.GetPrimaryScore() + this.GetSecondaryScore() + this.GetTertiaryScore();
        int nextStep = this.GetLevel() - 6 + 1;
        // The next threshold minus the current total. A total of 9 is level 9, so the next step is
        // 4, the threshold is (16 + 4) / 2 = 10, and 1 point remains.
        result = (nextStep * nextStep + nextStep) / 2 - total;
      }
      return result;
    }

    public int GetPointsForLevel()
    {
      int result;
      if (GameContext.GetCurrent().GetIsPaused())
      {
        result = 0;
      }
      else
      {
        this.GetPrimaryScore();
        this.GetSecondaryScore();
        this.GetTertiaryScore();
        // The gap between consecutive thresholds equals step + 1, so level 9 gives 10 - 6 = 4.
        int step = this.GetLevel() - 6;
        int nextStep = step + 1;
        int nextThreshold = (nextStep * nextStep + nextStep) / 2;
        int threshold = (step * step + step) / 2;
        result = nextThreshold - threshold;
      }
      return result;
    }

    /// <summary>
    /// Counts one point for each owned achievement that is unlocked. For each tracked kind with a
    /// stored level, adds that level plus one, capped at MaxLevel plus one: with MaxLevel 3, a
    /// stored 1 adds 2 and a stored 5 adds 4. Kinds with no entry add nothing.
    /// </summary>
    public int GetTotalProgress()
    {
      int progress = 0;
      foreach (Kind achievement in ProgressSaveData.ownedAchievements)
      {
        if (this.unlockedAchievements.Contains(achievement))
        {
          progress++;
        }
      }
      foreach (ItemKind kind in ProgressSaveData.GetTrackedStatistics())
      {
        int maxLevel = WagonBase.Create(kind).MaxLevel;
        if (this.intStatistics.ContainsKey((int)kind))
        {
          int level = this.intStatistics[(int)kind];
          if (level >= maxLevel)
          {
            progress += maxLevel + 1;
          }
          else
          {
            progress += level + 1;
          }
        }
      }
      return progress;
    }

    /// <summary>
    /// The value GetTotalProgress reaches when every owned achievement is unlocked and every
    /// tracked kind is at MaxLevel. WagonBase.Create runs once per kind on each call.
    /// </summary>
    public int GetMaxProgress()
    {
      int progress = ProgressSaveData.ownedAchievements.Count;
      foreach (ItemKind kind in ProgressSaveData.GetTrackedStatistics())
      {
        progress += 1 + WagonBase.Create(kind).MaxLevel;
      }
      return progress;
    }

    public float GetOverallProgress()
    {
      // Subtracting the fresh-profile baseline of 4 makes a new profile read 0 and a complete one
      // read 1.
      return (float)(this.GetTotalProgress() - 4) / (float)(this.GetMaxProgress() - 4);
    }

    public float GetLevelProgress()
    {
      // Gives 0 at the base level of 6 and 1 at unlockedCount.
      return (float)(this.GetLevel() - 6) / (float)(AssetLibrary.unlockedCount - 6);
    }

    public float GetCombinedProgress()
    {
      // Averages the two fractions with equal weight.
      return 0.5f * this.GetOverallProgress() + 0.5f * this.GetLevelProgress();
    }
  }
}
