/*
 * Holds a save's metadata — build, score, bolts, players, timestamp, mode code, screenshot and
 * flags — and serialises it in a fixed binary order. WriteFields and ReadFields must stay in exact
 * step, and fields added later are guarded by the format version so that data of version 0 or 1
 * still reads. Write and Read wrap the same fields as an encrypted string for ISerializable. The
 * level constructor gathers the values from a running level, while ToJson and LoadScreenshot
 * present them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Contracts;
using Components;
using Discord;
using Effects;
using Entities;
using Gameplay;
using Layout;
using Protocols;
using Scripting;
using Support;

namespace Profiles {
	public class LoadOptions : ISerializable {
		/// <summary>
		/// Written first by WriteFields; a new field needs the same version guard in both
		/// WriteFields and ReadFields.
		/// </summary>
		public int FormatVersion = 3;

		public string Build = GameVersion.CurrentVersion();
		public SaveCode Progress;
		public int Bolts;
		public Dictionary<string, Pair<string, List<int>>> PlayersById;
		public int Score;
		/// <summary>
		/// Set only by ReadFields, to the version found in the data.
		/// </summary>
		public int LoadedVersion;
		public bool IsReplayable = true;
		public long UniqueGameId;
		public byte[] Screenshot;
		public int MaxPlayers;
		public bool Hardcore;
		/// <summary>
		/// Not part of WriteFields; SaveManager reads it from the int that comes before the fields.
		/// </summary>
		public int Crashes;
		public DateTime Timestamp = DateTime.Now;

		public LoadOptions() {
		}

		public LoadOptions(LevelBase level) {
			var map = level.Map;
			Progress = level.GetModeSetting();
			EndlessRougeScene scene;
			// Bolts stays 0 unless the level is an EndlessRougeScene.
			if (ObjectLookup.TryCast<EndlessRougeScene, LevelBase>(level, out scene)) {
				Bolts = scene.GetScoreboard().GetLevel();
			}
			Score = level.GetActionCount();
			IsReplayable = level.IsReplayable;
			PlayersById = new Dictionary<string, Pair<string, List<int>>>(DelegateEqualityComparer<string>.Default());
			foreach (Worker entity in map.GetUnits()) {
				var userId = entity.leaderboardNameProperty.IsSet(entity) ? entity.leaderboardNameProperty.Get(entity) : "";
				var userName = entity.displayNameProperty.IsSet(entity) ? entity.displayNameProperty.Get(entity) : "";
				// Workers without both a leaderboard id and a display name are skipped; workers
				// sharing an id are grouped, for example ids 3 and 7 under one entry.
				if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userId)) {
					if (PlayersById.TryGetValue(userId, out var playerInformationEntry)) {
						playerInformationEntry.Second.Add(entity.GetWorkerId());
					} else {
						PlayersById[userId] = PairFactory.Create(userName, new List<int> { entity.GetWorkerId() });
					}
				}
			}

			Hardcore = level.GetIsLive();
			UniqueGameId = level.GetStartTicks();
		}

		public Entry LoadScreenshot(GraphicsDevice graphicsDevice) {
			// The first two bytes are a little-endian width, so 0x40, 0x01 gives 64 + 256 = 320;
			// at least two bytes are required.
			var width = Screenshot[0] + (Screenshot[1] << 8);
			var ms = new MemoryStream();
			using (var zip = new CipherStream(new MemoryStream(Screenshot, 2, Screenshot.Length - 2), System.IO.Compression.CompressionMode.Decompress)) {
				zip.CopyTo(ms);
				byte[] data10 = ms.ToArray();
				// Height is pixel bytes / (width × 4), so 320 × 180 × 4 = 230,400 bytes gives 180.
				var screenShot = new Texture2D(graphicsDevice, width, data10.Length / (width << 2));
				screenShot.SetData(data10);
				// Anything AddLast returns is disposed, which keeps the number of cached textures
				// bounded.
				var cpy = screenshotCache.AddLast(screenShot);
				if (cpy != null)
				{ cpy.Dispose(); }
				return new Entry(screenShot, true);
			}
		}

		static RingBuffer<Texture2D> screenshotCache = new RingBuffer<Texture2D>(SaveFileSystem.MaxSlots + 2);
		static byte[] _s_DESKey = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
		static byte[] _s_DESIV = new byte[] { 0x10, 0x32, 0x54, 0x76, 0x98, 0xBA, 0xDC, 0xFE };

		static string encrypt (byte[] inData) {
			var csp = DES.Create().CreateEncryptor(_s_DESKey, _s_DESIV);
			// Encrypts with this class's own DES key and IV, not the save file key, then encodes
			// with Base64Codec.
			return Base64Codec.Encode(csp.TransformFinalBlock(inData, 0, inData.Length), 0, -1);
		}
		static byte[] decrypt (string inString) {
			var csp = DES.Create().CreateDecryptor(_s_DESKey, _s_DESIV);
			var inBytes = Base64Codec.Decode(inString);
			return csp.TransformFinalBlock(inBytes, 0, inBytes.Length);
		}

		public string ToJson() {
			// Only the id and display name of each player are emitted; worker ids are left out.
			var userDataListJson = string.Join(", ", PlayersById.Select(a => string.Format("{{ \"userid\" : \"{0}\", \"name\" : \"{1}\"}}", a.Key, a.Value.First)));
			var screenShotData = "";
			if (Screenshot != null) {
				screenShotData = Convert.ToBase64String(Screenshot);
			}
			return string.Format("{{ " +
					"\"build\" : \"{0}\", " +
					"\"score\" : {1}, " +
					"\"bolts\" : {2}, " +
					"\"hardcore\" : {3}, " +
					"\"players\" : [{4}], " +
					"\"difficulty\" : {5}, " +
					"\"seed\" : {6}, " +
					"\"seedString\" : \"{7}\", " +
					"\"mode\" : {8}, " +
					"\"crashes\" : {9}, " +
					"\"uniqueGameId\" : \"{10}\", " +
					"\"screenshotPNG\" : \"{11}\", " +
					"\"maxPlayers\" : \"{12}\"" +
				" }}"
			, Build, Score, Bolts, Hardcore ? "true" : "false"
			, userDataListJson, (int)Progress.GetVariant(), Progress.GetSeed(), Progress.ToString()
			, (int)Progress.GetGameMode(), Crashes, UniqueGameId, screenShotData, MaxPlayers);
		}

		public void Write(BinaryWriter writer) {
			using (var ms = new MemoryStream()) {
				using (var writerToStoreInto = new BinaryWriter(ms)) {
					this.WriteFields(writerToStoreInto);
					ms.Position = 0;
					// BinaryWriter writes the string with a length prefix, and Read relies on
					// that.
					writer.Write(encrypt(ms.ToArray()));
				}
			}
		}
		public void Read(BinaryReader reader) {
			using (var ms = new MemoryStream(decrypt(reader.ReadString()))) {
				using (var readerToReadFrom = new BinaryReader(ms)) {
					this.ReadFields(readerToReadFrom);
				}
			}
		}
		public void ReadFields(BinaryReader reader) {
			int SaveGameDataVersion = reader.ReadInt32();
			Build = reader.ReadString();
			Score = reader.ReadInt32();
			Bolts = reader.ReadInt32();
			UniqueGameId = reader.ReadInt64();
			Hardcore = reader.ReadBoolean();

			int playerInformationLength = reader.ReadInt32();
			PlayersById = new Dictionary<string, Pair<string, List<int>>>(DelegateEqualityComparer<string>.Default());
			for (int i = 0; i < playerInformationLength; i++) {
				string userId = reader.ReadString();
				int userNameArraySize = reader.ReadInt32();
				// Names are stored as UTF-16 (Encoding.Unicode) bytes with a byte-length prefix.
				string userName = System.Text.Encoding.Unicode.GetString(ReadBlock(reader, userNameArraySize));
				int avatarArraySize = reader.ReadInt32();
				var avatarLst = new List<int>();
				for (int j = 0; j < avatarArraySize; j++) {
					avatarLst.Add(reader.ReadInt32());
				}
				PlayersById[userId] = PairFactory.Create(userName, avatarLst);
			}
			// Stored as a UTC file time and turned into local time on read.
			Timestamp = DateTime.FromFileTimeUtc(reader.ReadInt64()).ToLocalTime();
			Progress = new SaveCode();
			Progress.ReadHeader(reader);

			var screenshotPNGLength = reader.ReadInt32();
			Screenshot = ReadBlock(reader, screenshotPNGLength);
			// Version 0 data leaves MaxPlayers at 0, and data below version 2 keeps IsReplayable
			// at its default of true.
			if (SaveGameDataVersion >= 1) {
				MaxPlayers = reader.ReadInt32();
			}
			if (SaveGameDataVersion >= 2) {
				IsReplayable = reader.ReadBoolean();
			}

			this.LoadedVersion = SaveGameDataVersion;
		}
		/// <summary>
		/// Same chunked read as in SaveManager: 80 KiB at a time, returning fewer bytes if the
		/// stream ends.
		/// </summary>
		private static byte[] ReadBlock(BinaryReader reader, int count) {
			if (count <= 0) {
				return reader.ReadBytes(count);
			}
			using (var ms = new MemoryStream()) {
				while (ms.Length < count) {
					var chunk = reader.ReadBytes((int)Math.Min(81920L, count - ms.Length));
					if (chunk.Length == 0) {
						break;
					}
					ms.Write(chunk, 0, chunk.Length);
				}
				return ms.ToArray();
			}
		}
		public void WriteFields(BinaryWriter writer) {
			writer.Write(FormatVersion);
			writer.Write(Build);
			writer.Write(Score);
			writer.Write(Bolts);
			writer.Write(UniqueGameId);
			writer.Write(Hardcore);

			writer.Write(PlayersById.Values.Count);

			foreach (var userDataEntry in PlayersById) {
				writer.Write(userDataEntry.Key);
				// Despite the variable name, this is UTF-16, which matches ReadFields.
				var utf8bytes = System.Text.Encoding.Unicode.GetBytes(userDataEntry.Value.First);
				writer.Write(utf8bytes.Length);
				writer.Write(utf8bytes);
				writer.Write(userDataEntry.Value.Second.Count);
				foreach (var userAvatar in userDataEntry.Value.Second) {
					writer.Write(userAvatar);
				}
			}
			writer.Write(Timestamp.ToFileTimeUtc());
			Progress.WriteHeader(writer);

			if (this.Screenshot == null) {
				// A null screenshot is replaced on the object itself, so a length of 0 is written
				// and later reads give an empty array.
				this.Screenshot = new byte[0];
			}
			writer.Write(this.Screenshot.Length);
			writer.Write(this.Screenshot);
			if (FormatVersion >= 1) {
				writer.Write(MaxPlayers);
			}

			if (FormatVersion >= 2) {
				writer.Write(IsReplayable);
			}
		}
	}
}
