using System;
using System.Collections.Generic;
using Effects;
using Entities;
using Profiles;
using Statistics;

namespace Support
{
	/// <summary>
	/// Where save games and replays are written in the game's storage: the autosave, the save
	/// last written, and a fresh file name for each new replay.
	/// </summary>
	public static class SaveFileSystem
	{
		/// <summary>
		/// How many save games the save list shows.
		/// </summary>
		public const int MaxSlots = 10;

		/// <summary>
		/// Saves need the game's storage; without it (no storage device) there is none.
		/// </summary>
		public static bool IsSupported()
		{
			return GameApp.FileStorage != null;
		}

		public static string GetAutosavePath()
		{
			return GameVersion.SaveGamesFolder() + "/autosave.sav";
		}

		/// <summary>
		/// The save game written last.
		/// </summary>
		public static void SetLastSave(string fileName)
		{
			lastSave = fileName;
		}

		/// <summary>
		/// A replay file name not used before: the replay folder and the current UTC file time.
		/// </summary>
		public static string NewReplayPath()
		{
			long stamp = DateTime.UtcNow.ToFileTimeUtc();
			if (stamp <= lastReplayStamp)
			{
				stamp = lastReplayStamp + 1;
			}
			lastReplayStamp = stamp;
			return GameVersion.ReplaysFolder() + "/" + stamp + ".replay";
		}

		/// <summary>
		/// The save games under SaveGames/, at most MaxSlots: each one's load options, whether it
		/// is the autosave, its path and its slot.
		/// </summary>
		public static IEnumerable<Quad<LoadOptions, bool, string, int>> ListSaves()
		{
			string[] files = GameApp.FileStorage.Split(GameVersion.SaveGamesFolder(), "sav");
			for (int i = 0; i < files.Length && i < MaxSlots; i++)
			{
				string path = GameVersion.SaveGamesFolder() + "/" + files[i];
				yield return new Quad<LoadOptions, bool, string, int>(SaveManager.ReadSaveFile(path), path == GetAutosavePath(), path, i);
			}
		}

		private static string lastSave;

		private static long lastReplayStamp;
	}
}
