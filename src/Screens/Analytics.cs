using System;
using System.Collections.Generic;
using Contracts;
using Statistics;

namespace Protocols
{
	/// <summary>
	/// The player block list as the online code checks it: the ids in "blocklist.txt" (one per
	/// line, as the platform writes it), read once the settings are loaded. A host drops the
	/// entries of blocked players from the room and sends them the handshake that tells them so.
	/// </summary>
	public static class Analytics
	{
		private static readonly HashSet<string> blockedIds = new HashSet<string>();

		/// <summary>
		/// Set when the online service reports this player banned from public lobbies. Nothing in
		/// this build reports a ban.
		/// </summary>
		public static bool BannedFromLobbies;

		/// <summary>
		/// Reads the block list again. A missing or unreadable file leaves the list as it was.
		/// </summary>
		public static void LoadBlockList()
		{
			string text;
			try
			{
				if (!GameApp.FileStorage.Exists("blocklist.txt").Result)
				{
					return;
				}

				text = GameApp.FileStorage.ReadText("blocklist.txt").Result;
			}
			catch (Exception)
			{
				return;
			}

			lock (blockedIds)
			{
				blockedIds.Clear();
				foreach (string id in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					blockedIds.Add(id);
				}
			}
		}

		public static bool IsPlayerBlocked(string rawId)
		{
			lock (blockedIds)
			{
				return rawId != null && blockedIds.Contains(rawId);
			}
		}
	}
}
