/*
 * Packs a run's random base value, game mode and variant into a short text code and reads it back,
 * and hands out Loader streams seeded from that base value. The header is four bytes of baseRand
 * plus one byte holding mode and variant. ToString base64-encodes the header, drops the pad and
 * swaps '/' for '-'; FromCode reverses those steps and replaces invalid values. A shared counter
 * Loader supplies SeedSink keys in the order the sinks are created, and Write/Read persist that
 * counter ahead of the header. BuildItemList and the availability checks also read game-context
 * settings and progress, so their results depend on more than the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameEngine;
using Components;
using Contracts;
using Effects;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using Support;
using Mode = Contracts.Mode;

namespace Layout
{
    public class SaveCode : ISerializable
    {
        /// <summary>
        /// FromCode substitutes this for any character not marked in ValidChars, so a mistyped code
        /// still decodes instead of being rejected outright.
        /// </summary>
        const char PAD = '0';
        /// <summary>
        /// omit encoding  /
        /// </summary>
        const string EncTable =
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+-=";

        /// <summary>
        /// Indexed by character code; FromCode checks c &gt; 255 before indexing, so wider
        /// characters never reach the array.
        /// </summary>
        static bool[] ValidChars = new bool[256];
        /// <summary>
        /// Seed for every Loader this class builds, and also the first four bytes of the header.
        /// </summary>
        uint baseRand;
        GameMode mode;
        Mode enc;

        /// <summary>
        /// Marks each character of EncTable as valid; every other entry stays false.
        /// </summary>
        static SaveCode()
        {
            foreach (var c in SaveCode.EncTable)
                ValidChars[c] = true;
        }

        public uint GetSeed()
        {
            return baseRand;
        }

        List<ulong> usedSeeds = new List<ulong>();
        /// <summary>
        /// Filled through SeedSink.Record via AddRecordedPair and read back by index with
        /// GetRecordedPair.
        /// </summary>
        List<Pair<ulong, ulong>> recordedPairs = new List<Pair<ulong, ulong>>();

        /// <summary>
        /// Clears the recorded state and rebuilds the counter with the same arguments the
        /// constructor uses, so SeedSinks created afterwards draw from a fresh counter.
        /// </summary>
        public void ResetCaches()
        {
            usedSeeds.Clear();
            recordedPairs.Clear();
            counter = new Loader(baseRand, 0);
            cachedCode = null;
        }
        public SaveCode()
            : this(0, GameMode.Quick, Mode.Option0)
        {
        }

        public SaveCode(uint baseRand, GameMode mode, Mode enc)
        {
            this.mode = mode;
            this.enc = enc;
            this.baseRand = baseRand;
            counter = new Loader(baseRand, 0);
        }

        /// <summary>
        /// Throws when i is at or past the count; a negative i is left to the list indexer.
        /// </summary>
        public Pair<ulong, ulong> GetRecordedPair(int i)
        {
            if (recordedPairs.Count <= i)
                throw new Exception();
            return recordedPairs[i];
        }
        /// <summary>
        /// Stores a pair rebuilt through PairFactory.Create from the two fields of the given pair.
        /// </summary>
        public void AddRecordedPair(Pair<ulong, ulong> pair)
        {
            recordedPairs.Add(PairFactory.Create(pair.First, pair.Second));
        }

        /// <summary>
        /// Gives each supported owner type its own Loader offset of 1000000 + i + a type code from
        /// 1 to 5. For a PlayerProgress with i = 0 the offset is 1000005. Any other owner type
        /// throws ArgumentException.
        /// </summary>
        public Loader ForObject(object owner, int i)
        {
            ulong x = 0;
            if (owner is Blueprint)
                x = 1;
            else if (owner is Effects.LevelBase)
                x = 2;
            else if (owner is StandScreen)
                x = 3;
            else if (owner is EarthquakeEffect)
                x = 4;
            else if (owner is PlayerProgress)
                x = 5;
            else
            {
                throw new ArgumentException("Unspported type");
            }
            return new Loader(baseRand, 1000000UL + (ulong)i + x);
        }

        public SeedSink CreateSink()
        {
            return new SeedSink(this);
        }

        /// <summary>
        /// The counter comes before the header, and Read reads them in the same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            counter.Write(writer);
            WriteHeader(writer);
        }
        public void Read(BinaryReader reader)
        {
            counter.Read(reader);
            ReadHeader(reader);
        }
        /// <summary>
        /// Writes five bytes: baseRand as four bytes, then one byte with the mode in bits 0–4 and
        /// the variant in bits 5–7. A mode above 31 would spill into the variant bits, and a
        /// variant above 7 is cut off by the byte cast.
        /// </summary>
        public void WriteHeader(BinaryWriter writer)
        {
            writer.Write(baseRand);
            int enc = (byte) mode;
            enc |= ((int)(this.enc) << 5);
            writer.Write((byte)enc);
        }
        /// <summary>
        /// Mirrors WriteHeader: the low five bits give the mode and the top three give the variant.
        /// Values are not range-checked here; FromCode does that. cachedCode is cleared because the
        /// old code no longer matches the header.
        /// </summary>
        public void ReadHeader(BinaryReader reader)
        {
            baseRand = reader.ReadUInt32();
            int enc = reader.ReadByte();
            mode = (GameMode)(enc &  0x1f);
            this.enc = (Mode) (enc >> 5);
            
            cachedCode = null;
        }

        public Mode GetVariant()
        {
            return enc;
        }

        public GameMode GetGameMode()
        {
            return mode;
        }

        /// <summary>
        /// 選択される駅を返す
        /// </summary>
        public void BuildItemList(out Kind s, out List<ItemKind> enc)
        {
            // Uses a separate SaveCode whose counter starts at offset 1000000, so this instance's
            // counter is not advanced. The biome is drawn first and the item after it, and
            // changing that order changes every result.
            SaveCode temp = new SaveCode();
            temp.counter = new Loader(baseRand, 1000000);
            List<Kind> comp = DifficultyExtensions.GetAvailableBiomes(this.GetVariant());
            s = comp[temp.counter.NextIntBelow(comp.Count)];
            List<ItemKind> se = new List<ItemKind>();
            // Pool for the one random item. Brake, Buff and SlotMachine join it only under the
            // conditions checked below.
            List<ItemKind> be = new List<ItemKind>()
                                { ItemKind.Dynamite, ItemKind.Ghost, ItemKind.Supercharger, ItemKind.Crafting,
                                ItemKind.Compass, ItemKind.Milk, ItemKind.Transformer, ItemKind.Light };
            if (BiomeExtensions.IsSolid(s))
            {
                be.Add(ItemKind.Brake);
            }

            if (GameContext.GetCurrent().GetAllowMods() == true)
            {
                be.Add(ItemKind.Buff);
            }
            if (GameContext.GetCurrent().GetSettings().GetBool("SupporterWagon", false) && GameContext.GetUseDebugCamera())
            {
                be.Add(ItemKind.SlotMachine);
            }
            // The list always holds Crafting, Tank and Box plus one pick from the pool, so
            // Crafting can appear twice.
            se.Add(ItemKind.Crafting);
            se.Add(ItemKind.Tank);
            se.Add(ItemKind.Box);
            se.Add(be[temp.counter.NextIntBelow(be.Count)]);
            List<ItemKind> orderd = null;
            // Shuffles by giving each item a key of NextIntBelow(3) - 1 and sorting on it; OrderBy
            // computes each key once per item. The loop redraws until Ghost is not last, which can
            // only fail when Ghost was the pool pick, and each retry uses more draws.
            do
            {
                orderd = se.OrderBy(v => temp.counter.NextIntBelow(3) - 1).ToList();
            } while (orderd.Last() == ItemKind.Ghost);

            enc = orderd;
        }

        /// <summary>
        /// Quick requires the chosen biome to be unlocked, unless DifficultyExtensions.ForcedBiome
        /// is nonzero. It also requires every listed item to be a key in intStatistics.
        /// </summary>
        public bool IsQuickAllowed()
        {
            List<ItemKind> kk;
            Kind ss;
            BuildItemList(out ss, out kk);
            if (DifficultyExtensions.ForcedBiome == 0)
            {
                if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(ss) == false)
                {
                    return false;
                }
            }
            if (kk.Any(pp => GameContext.GetCurrent().GetMenuController().intStatistics.ContainsKey((int)pp) == false))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same 1000000 offset as BuildItemList but draws from GetBasicBiomes, so the two
        /// methods may pick different biomes.
        /// </summary>
        public Kind PickSeedEntry()
        {
            Loader counter = new Loader(baseRand, 1000000);
            List<Kind> comp = DifficultyExtensions.GetBasicBiomes(this.GetVariant());
            return comp[counter.NextIntBelow(comp.Count)];
        }
        public bool IsQuickVsAllowed()
        {
            Kind ss = PickSeedEntry();
            if (DifficultyExtensions.ForcedBiome == 0)
            {
                if (GameContext.GetCurrent().GetMenuController().unlockedAchievements.Contains(ss) == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Only Quick and QuickVS are gated; Endless and every other mode report available.
        /// </summary>
        public bool IsModeAvailable()
        {
            switch (GetGameMode())
            {
                case GameMode.Endless:
                    return true;
                case GameMode.Quick:
                    return IsQuickAllowed();
                case GameMode.QuickVS:
                    return IsQuickVsAllowed();
                default:
                    return true;
            }
        }

        public static SaveCode FromCode(string enc)
        {
            // Allocates one extra slot for the '=' pad that ToString trimmed.
            char[] chars = new char[enc.Length + 1];
            
            for (int i = 0; i < enc.Length; ++i)
            {
                char c = enc[i];
                // Characters outside EncTable become PAD, and '-' is mapped back to the '/' that
                // ToString replaced.
                if (c > 255 || SaveCode.ValidChars[c] == false)
                {
                    c = PAD;
                }
                if (c == '-')
                {
                    c = '/';
                }
                chars[i] = c;
            }
            chars[enc.Length] = '=';

            byte[] bytes;
            // Any decoding failure returns null instead of throwing.
            try
            {
                bytes = Base64Codec.Decode(new string(chars));
            }
            catch (Exception)
            {
                return null;
            }
            // Five bytes is the header size: four for baseRand and one for mode and variant.
            if (bytes.Length < 5)
            {
                return null;
            }
            SaveCode code = new SaveCode();
            code.ReadHeader(new BinaryReader(new MemoryStream(bytes)));
            // Out-of-range enum values, for example from a hand-edited code, fall back to Option0
            // and Quick.
            if (! Enum.IsDefined(typeof(Mode), code.enc))
            {
                code.enc = Mode.Option0;
            }
            if (! Enum.IsDefined(typeof(GameMode), code.mode))
            {
                code.mode = GameMode.Quick;
            }
            // Halloween and Sandbox codes are downgraded to Quick when the matching context flag
            // is off.
            if (GameContext.GetCurrent().GetIsNewVersion() == false && code.mode == GameMode.Halloween)
            {
                code.mode = GameMode.Quick;
            }
            if (GameContext.GetCurrent().GetShowTimer() == false && code.mode == GameMode.Sandbox)
            {
                code.mode = GameMode.Quick;
            }
            return code;
        }


        /// <summary>
        /// Five header bytes encode to eight base64 characters, and the last one is a single '='.
        /// That pad is dropped and '/' becomes '-', so the result is seven characters long. The
        /// result is also kept in cachedCode.
        /// </summary>
        public override string ToString()
        {
            MemoryStream memory = new MemoryStream(32);
            BinaryWriter writer = new BinaryWriter(memory);
            WriteHeader(writer);
            string ss = Convert.ToBase64String(memory.GetBuffer(), 0, (int)memory.Length);
            ss = ss.Replace("/", "-");
            cachedCode = ss.Substring(0, ss.Length - 1);
            return cachedCode;
        }

        private string cachedCode = null;
        /// <summary>
        /// Shared sequence that SeedSink keys are drawn from. The constructor and ResetCaches
        /// rebuild it, and Write/Read persist it.
        /// </summary>
        Loader counter;
        /// <summary>
        /// Holds one 64-bit key taken from the owning SaveCode's counter and forwards recorded
        /// pairs to that SaveCode.
        /// </summary>
        public class SeedSink : IRenderTargetProvider, ISerializable
        {
            ulong key;
            Action<Pair<ulong, ulong>> recorder;
            /// <summary>
            /// Leaves key at zero and sets no recorder, so Record does nothing on such a sink.
            /// </summary>
            public SeedSink()
            {
            }
            public SeedSink(SaveCode code)
            {
                // Makes two 32-bit draws: the first forms the low half and the second the high
                // half. Each new sink therefore advances the shared counter by two.
                this.key = code.counter.NextUInt32() + (((ulong)code.counter.NextUInt32()) << 32);
                this.recorder = code.AddRecordedPair;
            }
            public bool IsFinished()
            {
                return false;
            }
            public ulong GetKey()
            {
                return key;
            }
            public Pair<ulong, ulong> GetRecord()
            {
                throw new NotSupportedException();
            }
            public void Record(Pair<ulong, ulong> pair)
            {
                if (recorder != null)
                    recorder(pair);
            }
            /// <summary>
            /// Only the key is saved. The recorder link is not, so a sink restored through Read has
            /// no recorder unless it was built with one.
            /// </summary>
            public void Write(BinaryWriter writer)
            {
                writer.Write(key);
            }
            public void Read(BinaryReader reader)
            {
                key = reader.ReadUInt64();
            }
        }
    }
    
}
