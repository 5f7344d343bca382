/*
 * Builds, stores and reads save games, which are deflated binary data that is DES-encrypted only
 * when written to storage or submitted. Each presentation pass records the game time and the
 * highest unit count seen. When the scene allows it, SaveCheckpoint deflates metadata, time, state
 * and a bounded replay into the static LastCheckpoint buffer. CreateSaveData then builds a full
 * save in the static scratch buffer, either by re-wrapping that checkpoint or from live state, and
 * always appends the raw checkpoint. LastSaveSize marks how much of the scratch buffer is valid.
 * LoadCompressed reads the same layout back, and because the buffers are static, every instance
 * shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;
using App.Contracts;
using Callbacks;
using Components;
using Effects;
using Gameplay;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using GameSession = Scripting.GameSession;

namespace Entities {
	public class SaveManager : ISession, IDisposable, IPresentationPass {
		double lastGameTime;
		GameSession session;
		/// <summary>
		/// Tracks EndlessRougeScene entities; Present only looks at the first one.
		/// </summary>
		EntityFilter<EndlessRougeScene> sceneFilter;
		public static int CheckpointSize;
		byte[] saveBuffer;
		/// <summary>
		/// Both sizes are powers of two: 32 MiB for a full save and 16 MiB for a checkpoint.
		/// </summary>
		const int ScratchBufferSize = 33554432;
		const int CheckpointBufferSize = 16777216;
		/// <summary>
		/// Each replay cap is 150000 bytes below the matching buffer size: 16777216 − 150000 and
		/// 33554432 − 150000.
		/// </summary>
		const int ReducedReplaySize = 16627216;
		const int FullReplaySize = 33404432;
		const int CopyBufferSize = 81920;
		/// <summary>
		/// A high-water mark that only grows while playing; LoadCompressed resets it from the
		/// loaded metadata.
		/// </summary>
		int maxPlayers;
		/// <summary>
		/// The crash count read from the last loaded save; a save rebuilt from a checkpoint stores
		/// this value plus one.
		/// </summary>
		int crashCount;

		public byte[] GetSaveBuffer() {
			return saveBuffer;
		}

		public void SetSaveBuffer(byte[] buffer) {
			saveBuffer = buffer;
		}

		public static byte[] GetScratchBuffer() {
			return scratchBuffer;
		}

		int GetMaxReplaySize(bool reduced) {
			// SaveCheckpoint passes !Hardcore, so only hardcore games get the larger cap.
			if (!reduced) {
				return FullReplaySize;
			}
			return ReducedReplaySize;
		}

		public static void ResetLastSaveSize() {
			LastSaveSize = 0;
		}

		public static void FlushLastSave() {
			// Does nothing until a save has been built; the metadata comes from the unencrypted
			// scratch data, and the encrypted copy is the data that is submitted.
			if (LastSaveSize > 0) {
				int encryptSize;
				MenuFactory.SubmitSave(EncyptSaveGameBinaryData(GetScratchBuffer(), LastSaveSize, out encryptSize), encryptSize, ReadSaveBytes(GetScratchBuffer()));
			}
		}

		public SaveManager() {
			CheckpointSize = 0;
		}

		public void Dispose() { }

		public IEnumerable Enumerate() {
			yield return this;
		}

		public void Attach(GameSession g) {
			this.session = g;
			this.sceneFilter = new EntityFilter<EndlessRougeScene>(g.GetEntityManager(), false, false);
			this.sceneFilter.Refresh();
		}

		public void Present(GameTime gameTime, GameTime updateTime) {
			// Kept in milliseconds and written as the saved game time by both save paths.
			lastGameTime = gameTime.TotalGameTime.TotalMilliseconds;
			if (sceneFilter.Items.Count > 0) {
				EndlessRougeScene state = sceneFilter.Items.First();
				int j = state.Map.GetUnits().Count;
				if (j > maxPlayers) {
					maxPlayers = j;
				}
				// Saving happens only when GetTotalOffset reports true; the entity manager is then
				// presented so the snapshot sees the latest changes.
				if (state.GetTotalOffset()) {
					this.session.GetEntityManager().Present(null, null);
					// On a finishable turn, a new checkpoint is taken and a full save is rebuilt
					// from it; the autosave file is written only while GetShowTooltips is set.
					if (state.CanTurnFinish()) {
						SaveCheckpoint();
						if (CheckpointSize > 0) {
							TrySaveCheckpoint(true);
							if (GameContext.GetCurrent().GetShowTooltips()) {
								WriteSaveFile(GetScratchBuffer(), LastSaveSize, SaveFileSystem.GetAutosavePath());
							}
						}
					}
					// A pending change rebuilds the scratch save from live state, with the current
					// checkpoint appended.
					if (state.HasPendingChange()) {
						TrySaveCheckpoint(false);
					}
				}
			}
		}

		public static Stream OpenFile(string fileName) {
			// Blocks on the storage task; the returned stream decrypts on read but is still
			// deflated.
			return DecryptCoreStreamDataCoreFunction(GameApp.FileStorage.OpenStream(fileName).Result, -1);
		}

		public LoadOptions LoadFromBuffer(byte[] data, int length) {
			// Expects data that is deflated but not encrypted, as CreateSaveData leaves it in the
			// scratch buffer.
			return this.LoadCompressed(new MemoryStream(data), true);
		}

		public LoadOptions LoadFromFile(string fileName) {
			using (Stream stream = OpenFile(fileName)) {
				return this.LoadCompressed(stream, true);
			}
		}

		/// <summary>
		/// Reads fields in the order CreateSaveData writes them: crash count, metadata, game time,
		/// entity state, replay data, then optionally the checkpoint size and checkpoint bytes.
		/// </summary>
		LoadOptions LoadCompressed(Stream stream, bool readCheckpoint) {
			Log.Write("LoadCompressed", Log.LogLevel.Info);
			var timelines = new TimelineManager(new EntityCreator(), false);
			int savedCrashCount = 0;
			var loadOptions = new LoadOptions();
			// leaveOpen is true, so the caller's stream stays open; LoadFromFile disposes it.
			using (var unzipStream = new DeflateStream(stream, CompressionMode.Decompress, true)) {
				using (var reader = new BinaryReader(unzipStream)) {
					savedCrashCount = reader.ReadInt32();
					// Stored so that later checkpoint-based saves keep counting from the loaded
					// value.
					crashCount = savedCrashCount;
					loadOptions.ReadFields(reader);
					maxPlayers = loadOptions.MaxPlayers;
					double savedGameTime = reader.ReadDouble();
					Log.Write("ReadAll", Log.LogLevel.Info);
					timelines.ReadAllEntities(reader);
					Log.Write("ReadReplayData", Log.LogLevel.Info);
					session.GetSystem<ReplayRecorder>().LoadState(reader);
					session.GetSystem<ReplayRecorder>().SetMaxPeers(maxPlayers);
					Log.Write("stateTimeline.Update()", Log.LogLevel.Info);
					timelines.ApplyPendingChanges(session.GetEntityManager(), savedGameTime);
					Log.Write("EntityManager.Update()", Log.LogLevel.Info);
					session.GetEntityManager().Present(null, null);
					if (readCheckpoint) {
						int nLastCheckpointBytes = reader.ReadInt32();
						Console.WriteLine("Last checkpoint size=" + nLastCheckpointBytes.ToString());
						if (nLastCheckpointBytes > 0) {
							Log.Write("reader.ReadBytes(nLastCheckpointBytes)", Log.LogLevel.Info);
							// A checkpoint larger than the fixed array is copied into a growable
							// stream and LastCheckpoint is replaced; for example, 20,000,000 bytes
							// against 16,777,216 gives a new 20,000,000-byte array.
							if (nLastCheckpointBytes > LastCheckpoint.Length) {
								Log.Write("Err: Reading savegame with too large checkpoint; resizing LastCheckpoint size", Log.LogLevel.Error);
								using (var checkpointData = new MemoryStream()) {
									keepAliveWriteStreamCopyToStream(unzipStream, checkpointData, nLastCheckpointBytes);
									int readBytes = (int)checkpointData.Length;
									if (readBytes > LastCheckpoint.Length) {
										LastCheckpoint = new byte[readBytes];
									}
									Buffer.BlockCopy(checkpointData.GetBuffer(), 0, LastCheckpoint, 0, readBytes);
									CheckpointSize = readBytes;
								}
							} else {
								// A MemoryStream over the existing array cannot grow, which is why
								// the size was checked first.
								keepAliveWriteStreamCopyToStream(unzipStream, new MemoryStream(LastCheckpoint), nLastCheckpointBytes);
								CheckpointSize = nLastCheckpointBytes;
							}
							Log.Write("CreateSaveGameData(nLastCheckpointBytes)", Log.LogLevel.Info);
							// Rebuilds the scratch save from the loaded checkpoint, so
							// LastSaveSize is valid right after loading.
							TrySaveCheckpoint(true);
						}
					}
				}
			}
			session.GetEntityManager().Present(null, null);
			timelines.RefreshTimelines();
			int count = 0;
			foreach (Context entity in session.GetEntityManager().EnumerateOfType<Context>()) {
				// Ticks the screen once per 1000 entities (at 0, 1000, 2000…) so long loads still
				// present frames.
				if (count % 1000 == 0) {
					GameApp.TickScreen();
				}
				count++;
				// Every loaded context becomes local and clean, and its slots are cleared before
				// the owner is set again.
				entity.SetRemote(false);
				entity.SetDirty(false);
				int playerIndex = GameApp.GetActiveScreen().GetLocalPlayerIndex();
				entity.Slots.ClearFor(entity);
				if (playerIndex == -1) {
					// Offline the owner goes back to its default, unset: an owner set (even to -1)
					// makes IsLocalAuthority false, and the loaded level would never update.
					entity.Slots.Revert(entity);
				} else {
					entity.Slots.Set(playerIndex, entity);
				}
				if (entity is Worker) {
					// Loaded workers start asleep.
					entity.SetAwake(false);
				}
			}
			var level = session.FindEntity<LevelBase>();
			if (level != null && loadOptions != null) {
				// The level's tick is set to the loaded crash count.
				level.SetTick(savedCrashCount);
				var scene = level as EndlessRougeScene;
				if (scene != null) {
					scene.MarkAllRefresh();
				}
			}
			var map = session.FindEntity<TrackMap>();
			if (map != null) {
				// Clears the map's blocked names by setting an empty list.
				map.BlockedNames.Set(new List<Pair<string, string>>(), map);
			}
			session.GetEntityManager().Present(null, null);
			return loadOptions;
		}

		public void CommitSave(LoadOptions options, string fileName) {
			// An autosave only rewrites the current scratch save when tooltips are on and a save
			// exists; it is never registered with the menu controller.
			if (fileName == SaveFileSystem.GetAutosavePath()) {
				if (GameContext.GetCurrent().GetShowTooltips() && LastSaveSize > 0) {
					WriteSaveFile(GetScratchBuffer(), LastSaveSize, SaveFileSystem.GetAutosavePath());
				}
				return;
			}
			try {
				GameContext.GetCurrent().GetMenuController().TryAddFlag(options, fileName);
				GameContext.GetCurrent().GetMenuController().SaveProgress();
				SaveFileSystem.SetLastSave(fileName);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
			}
		}

		void SaveCheckpoint() {
			var level = session.FindEntity<LevelBase>();
			var map = session.FindEntity<TrackMap>();
			// Without both a level and a map, CheckpointSize becomes 0, and checkpoint-based saves
			// then return 0.
			if (level == null || map == null) {
				CheckpointSize = 0;
				return;
			}
			session.GetEntityManager().Present(null, null);
			// The stream wraps the fixed LastCheckpoint array, so writing past its length throws
			// instead of growing.
			using (var ms = new MemoryStream(LastCheckpoint)) {
				using (var zipStream = new DeflateStream(ms, CompressionLevel.Fastest, true)) {
					zipStream.Flush();
					using (var writer = new BinaryWriter(zipStream)) {
						var options = new LoadOptions(level);
						options.MaxPlayers = maxPlayers;
						options.Screenshot = level.GetScreenshot();
						options.WriteFields(writer);
						writer.Write(lastGameTime);
						session.GetSystem<ReplayRecorder>().WriteState(writer, lastGameTime);
						writer.Flush();
						int reserve = 16384;
						// The budget is the smaller of the replay cap and the space left after the
						// compressed bytes so far and a 16384-byte reserve; for example,
						// 16,777,216 − 1,000,000 − 16,384 = 15,760,832, which is below the reduced
						// cap.
						int replayLength = Math.Min(GetMaxReplaySize(!options.Hardcore), LastCheckpoint.Length - (int)ms.Position - reserve);
						session.GetSystem<ReplayRecorder>().CopyTo(writer, replayLength);
					}
				}
				ms.Flush();
				// Read after the deflate stream is disposed, so its final block is already in the
				// array.
				CheckpointSize = (int)ms.Position;
			}
		}

		public bool TrySaveCheckpoint(bool fromCheckpoint) {
			// Overwrites the scratch buffer; a result of 0 makes FlushLastSave and CommitSave skip
			// writing.
			LastSaveSize = CreateSaveData(fromCheckpoint, GetScratchBuffer());
			return LastSaveSize > 0;
		}

		int CreateSaveData(bool fromCheckpoint, byte[] buffer) {
			if (fromCheckpoint && !HasLastCheckpoint()) {
				return 0;
			}
			var level = session.FindEntity<LevelBase>();
			if (level == null) {
				return 0;
			}
			int savedCrashCount = crashCount;
			if (fromCheckpoint) {
				// A save rebuilt from the checkpoint stores one more crash than was loaded (for
				// example, 2 becomes 3); a live save keeps the count unchanged.
				savedCrashCount = crashCount + 1;
			}
			long position = 0L;
			using (var ms = new MemoryStream(buffer)) {
				using (var stream = new DeflateStream(ms, CompressionLevel.Optimal, true)) {
					using (var writer = new BinaryWriter(stream)) {
						writer.Write(savedCrashCount);
						if (fromCheckpoint) {
							using (var lastCheckPointStream = new MemoryStream(LastCheckpoint, 0, CheckpointSize)) {
								using (var unzipLastCheckpointStream = new DeflateStream(lastCheckPointStream, CompressionMode.Decompress, true)) {
									Console.WriteLine("CreateSaveGameData.keepAliveWriteStreamCopyToStream(unzipLastCheckpointStream, stream)");
									// The checkpoint is inflated and deflated again behind the
									// crash count, so the result has the same layout as a live
									// save.
									keepAliveWriteStreamCopyToStream(unzipLastCheckpointStream, stream);
								}
							}
							// ms.Position counts only compressed bytes already flushed, so the
							// logged sizes are approximate.
							Log.Write("CreateSaveGameData: mainSize = " + ms.Position.ToString(), Log.LogLevel.Info);
							position = ms.Position;
						} else {
							if (session.FindEntity<TrackMap>() == null) {
								// Returning here still disposes the streams, and the caller sees a
								// size of 0.
								return 0;
							}
							new LoadOptions(level) { Screenshot = level.GetScreenshot(), MaxPlayers = maxPlayers }.WriteFields(writer);
							position = ms.Position;
							Log.Write("CreateSaveGameData: metadata size = " + position.ToString(), Log.LogLevel.Info);
							writer.Write(lastGameTime);
							Console.WriteLine("CreateSaveGameData.WriteAll()");
							session.GetSystem<ReplayRecorder>().WriteState(writer, lastGameTime);
							Log.Write("CreateSaveGameData: fullstate size = " + (ms.Position - position).ToString(), Log.LogLevel.Info);
							position = ms.Position;
							Console.WriteLine("CreateSaveGameData.CopyMostRecentReplayDataUpTo()");
							writer.Flush();
							int reserve = 16384;
							// The replay gets what is left after the compressed bytes so far, room
							// for the appended checkpoint, and a 16384-byte reserve; for example,
							// 33,554,432 − 2,000,000 − 5,000,000 − 16,384 = 26,538,048.
							session.GetSystem<ReplayRecorder>().CopyTo(writer, buffer.Length - (int)ms.Position - CheckpointSize - reserve);
							Log.Write("CreateSaveGameData: replay size = " + (ms.Position - position).ToString(), Log.LogLevel.Info);
							position = ms.Position;
						}
						// The size is always written, even when it is 0, because LoadCompressed
						// always reads it when readCheckpoint is set.
						writer.Write(CheckpointSize);
						if (CheckpointSize > 0) {
							using (var lastCheckPointStream = new MemoryStream(LastCheckpoint, 0, CheckpointSize)) {
								Console.WriteLine("CreateSaveGameData.keepAliveWriteStreamCopyToStream(lastCheckPointStream, stream)");
								// The checkpoint is copied still compressed, and LoadCompressed
								// copies these bytes back into LastCheckpoint as they are.
								keepAliveWriteStreamCopyToStream(lastCheckPointStream, stream);
							}
						}
						Log.Write("CreateSaveGameData: lastcheckpoint size = " + (ms.Position - position).ToString(), Log.LogLevel.Info);
					}
				}
				ms.Flush();
				// The length of the compressed save, taken after the deflate stream has written
				// its final block.
				return (int)ms.Position;
			}
		}

		/// <summary>
		/// Both overloads copy through the shared static zipBuffer, so they must not run at the
		/// same time; this one ticks the screen once every 8 chunks.
		/// </summary>
		static void keepAliveWriteStreamCopyToStream(Stream from, Stream to) {
			int read;
			int t = 0;
			while ((read = from.Read(zipBuffer, 0, zipBuffer.Length)) != 0) {
				t++;
				to.Write(zipBuffer, 0, read);
				if (t % 8 == 0) {
					GameApp.TickScreen();
				}
			}
		}

		/// <summary>
		/// Copies at most length bytes, and fewer if the source ends first.
		/// </summary>
		static void keepAliveWriteStreamCopyToStream(Stream from, Stream to, int length) {
			int read;
			int t = 0;
			while (length > 0 && (read = from.Read(zipBuffer, 0, Math.Min(zipBuffer.Length, length))) > 0) {
				to.Write(zipBuffer, 0, read);
				length -= read;
				if (t % 8 == 0) {
					GameApp.TickScreen();
				}
			}
		}

		/// <summary>
		/// Encrypts the first length bytes and writes them; any failure is logged and reported as
		/// false.
		/// </summary>
		public static bool WriteSaveFile(byte[] data, int length, string littleFileName) {
			try {
				int encryptSize;
				byte[] encryptedData = EncyptSaveGameBinaryData(data, length, out encryptSize);
				GameApp.FileStorage.WriteBytes(littleFileName, encryptedData, 0, encryptSize);
				return true;
			} catch(Exception e) {
				Log.Write("Error: cound not write savegame to disc", Log.LogLevel.Error);
				Log.Write(e.ToString(), Log.LogLevel.Error);
			}
			return false;
		}
		public static void SplitSaveFile(string fileName) {
			// Reads the file as stored, without decrypting it: metadata fields, a block count,
			// then that many length-prefixed deflated blocks, each inflated to its own file (with
			// 3 blocks: .plain, .plain.1 and .plain.2).
			if (string.IsNullOrEmpty(fileName) || !GameApp.FileStorage.Exists(fileName).Result) { return; }

				using (var stream = new BinaryReader(GameApp.FileStorage.OpenStream(fileName).Result, System.Text.Encoding.Default))
				{
					var saveGameData = new LoadOptions();
					saveGameData.ReadFields(stream);
					int count = stream.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						int streamLength = stream.ReadInt32();
						byte[] fileData = ReadBlock(stream, streamLength);
						var deflated = new DeflateStream(new MemoryStream(fileData), CompressionMode.Decompress);
						MemoryStream msStream = new MemoryStream();
						deflated.CopyTo(msStream);
						deflated.Dispose();
						fileData = msStream.ToArray();
						if (i == 0)
						{
							GameApp.FileStorage.WriteBytes(fileName + ".plain", fileData, 0, fileData.Length);
						}
						else
						{
							GameApp.FileStorage.WriteBytes(fileName + ".plain." + i.ToString(), fileData, 0, fileData.Length);
						}
					}
				}
		}

		/// <summary>
		/// Reads in 80 KiB chunks until count bytes are read or the stream ends, returning a
		/// shorter array when it ends early; 0 gives an empty array, and a negative count makes
		/// ReadBytes throw.
		/// </summary>
		private static byte[] ReadBlock(BinaryReader reader, int count) {
			if (count <= 0) {
				return reader.ReadBytes(count);
			}
			using (var ms = new MemoryStream()) {
				while (ms.Length < count) {
					var chunk = reader.ReadBytes((int)Math.Min((long)CopyBufferSize, count - ms.Length));
					if (chunk.Length == 0) {
						break;
					}
					ms.Write(chunk, 0, chunk.Length);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Only decrypts, so the .plain file still holds the deflated save.
		/// </summary>
		public static void DecompressSaveFile(string fileName) {
			if (string.IsNullOrEmpty(fileName) || !GameApp.FileStorage.Exists(fileName).Result) { return; }

			Stream stream = null;
			try {
				GameApp.TickScreen();
				stream = GameApp.FileStorage.OpenStream(fileName).Result;

				//get all bytes
				var gameStateDecryptedStream = DecryptCoreStreamDataCoreFunction(stream, -1);
				MemoryStream ms = new MemoryStream();
				gameStateDecryptedStream.CopyTo(ms);
				var gameStateBytes = ms.ToArray();

				GameApp.FileStorage.WriteBytes(fileName + ".plain", gameStateBytes, 0, gameStateBytes.Length);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
			} finally {
				if (stream != null) {
					stream.Close();
				}
			}
		}

		public static LoadOptions ReadSaveFile(string fileName) {
			if (string.IsNullOrEmpty(fileName) || !GameApp.FileStorage.Exists(fileName).Result) { return null; }

			Stream stream = null;
			try {
				GameApp.TickScreen();
				stream = GameApp.FileStorage.OpenStream(fileName).Result;
				// Decrypts, then inflates, and reads the crash count and metadata only; a missing
				// file or any failure gives null.
				return CreateMetaDataFromFileStream(DecryptCoreStreamDataCoreFunction(stream, -1), false);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
				return null;
			} finally {
				if (stream != null) {
					stream.Close();
				}
			}
		}

		public static LoadOptions ReadSaveBytes(byte[] eniGameData) {
			try {
				// Expects unencrypted deflated bytes, as in the scratch buffer.
				return CreateMetaDataFromFileStream(new MemoryStream(eniGameData), false);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
				return null;
			}
		}

		public static LoadOptions ReadSaveStream(Stream stream) {
			try {
				return CreateMetaDataFromFileStream(stream, false);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
				return null;
			}
		}

		public LoadOptions LoadLastCheckpoint() {
			if (LastCheckpoint == null || CheckpointSize == 0) {
				return null;
			}
			try {
				// Checkpoints have no leading crash count, so fullSGD skips it.
				return CreateMetaDataFromFileStream(new MemoryStream(LastCheckpoint), true);
			} catch(Exception e) {
				Log.Write(e.ToString(), Log.LogLevel.Error);
				return null;
			}
		}

		static LoadOptions CreateMetaDataFromFileStream(Stream stream, bool fullSGD) {
			// leaveOpen is true, so the caller's stream is not closed, and only the head of the
			// data is inflated.
			using (var stream1 = new DeflateStream(stream, CompressionMode.Decompress, true))
			{
				using (var serializationTempBinaryReader = new BinaryReader(stream1))
				{
					var saveGameData = new LoadOptions();
					if (!fullSGD)
					{ saveGameData.Crashes = serializationTempBinaryReader.ReadInt32(); }
					saveGameData.ReadFields(serializationTempBinaryReader);
					return saveGameData;
				}
			}
		}

		static byte[] EncyptSaveGameBinaryData(byte[] inputBytes, int length, out int encryptSize) {
			var ltw = DES.Create().CreateEncryptor(_s_DESKey, _s_DESIV);
			var bytes = inputBytes;
			// DES uses CBC with PKCS7 padding by default, so the output is rounded up to the next
			// multiple of 8 (for example, 1003 bytes become 1008, and 1000 become 1008).
			byte[] outBytes = ltw.TransformFinalBlock(bytes, 0, length);
			encryptSize = outBytes.Length;
			return outBytes;
		}

		static Stream DecryptCoreStreamDataCoreFunction(Stream inStream, int maxLength = -1) {
			var csp = DES.Create().CreateDecryptor(_s_DESKey, _s_DESIV);
			// Decryption happens as the stream is read; disposing the CryptoStream also disposes
			// inStream.
			var decryptor = new CryptoStream(inStream, csp, CryptoStreamMode.Read);
			return decryptor;
		}

		internal bool HasLastCheckpoint() { var rv = null != LastCheckpoint && CheckpointSize > 0; return rv; }

		static byte[] _s_DESKey = new byte[] { 0x73, 0x20, 0x62, 0x0A, 0xA0, 0xEF, 0xF8, 0xF9 };
		static byte[] _s_DESIV = new byte[] { 0x21, 0x43, 0x65, 0x87, 0xA9, 0xCB, 0xED, 0x0F };
		/// <summary>
		/// The static checkpoint holds deflated metadata, time, state and replay; LoadCompressed
		/// may replace it with a larger array.
		/// </summary>
		public static byte[] LastCheckpoint = new byte[CheckpointBufferSize];
		static byte[] scratchBuffer = new byte[ScratchBufferSize];
		/// <summary>
		/// The number of valid bytes at the start of the scratch buffer; 0 means there is no save
		/// to write.
		/// </summary>
		public static int LastSaveSize = 0;
		static byte[] zipBuffer = new byte[CopyBufferSize];
	}
}
