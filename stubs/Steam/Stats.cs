// Stand-in for the store platform's stats interface: achievements set and read back, integer
// stats, and leaderboards that keep each user's score and rank them, all held in memory. Results
// arrive as callback records through the pump (GR.b), as on the platform.
using System;
using System.Collections.Generic;
using System.Linq;
using Records.Interop;
using Support;

namespace F
{
	public static class SteamUserStats
	{
		private const int StatsReceivedId = 1101;
		private const int AchievementStoredId = 1103;
		private const int ResultOk = 1;
		private static readonly object gate = new object();
		private static readonly List<string> achievements = new List<string>();
		private static readonly HashSet<string> unlocked = new HashSet<string>();
		private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		private static readonly List<string> leaderboards = new List<string>();
		private static readonly Dictionary<ulong, Dictionary<ulong, int>> scores = new Dictionary<ulong, Dictionary<ulong, int>>();
		private static bool statsReceived;

		/// <summary>Asks for the local user's stats; the stats-received record follows with the next pump.</summary>
		public static bool A()
		{
			lock (gate)
				statsReceived = true;
			GR.Raise(StatsReceivedId, new RecordWriter(20).Put(0, (ulong)0).Put(8, ResultOk).Put(12, D.DisplayInfo.B().Value).Bytes);
			return true;
		}

		/// <summary>Clears every stat, and the achievements too when asked.</summary>
		public static bool A(bool achievementsToo)
		{
			lock (gate)
			{
				stats.Clear();
				if (achievementsToo)
					unlocked.Clear();
			}
			return true;
		}

		/// <summary>Stores the stats; fails until they have been asked for.</summary>
		public static bool a()
		{
			lock (gate)
				return statsReceived;
		}

		/// <summary>Number of achievements known.</summary>
		public static uint B()
		{
			lock (gate)
				return (uint)achievements.Count;
		}

		/// <summary>Name of the achievement at index.</summary>
		public static string A(uint index)
		{
			lock (gate)
				return index < achievements.Count ? achievements[(int)index] : string.Empty;
		}

		/// <summary>Whether the achievement is unlocked; false when the stats were not asked for.</summary>
		public static bool A(string name, out bool achieved)
		{
			lock (gate)
			{
				Know(name);
				achieved = unlocked.Contains(name);
				return statsReceived;
			}
		}

		/// <summary>Unlocks an achievement; fails until the stats have been asked for.</summary>
		public static bool A(string name)
		{
			lock (gate)
			{
				if (!statsReceived)
					return false;
				Know(name);
				unlocked.Add(name);
				return true;
			}
		}

		/// <summary>Sets an integer stat; fails until the stats have been asked for.</summary>
		public static bool A(string name, int value)
		{
			lock (gate)
			{
				if (!statsReceived)
					return false;
				stats[name] = value;
				return true;
			}
		}

		/// <summary>
		/// Shows progress towards an achievement: the achievement-stored record follows with the
		/// next pump. False when it is already unlocked.
		/// </summary>
		public static bool A(string name, uint current, uint max)
		{
			lock (gate)
			{
				Know(name);
				if (unlocked.Contains(name))
					return false;
			}
			GR.Raise(AchievementStoredId, new RecordWriter(148).Put(0, (ulong)0).Put(8, (byte)0).Put(9, name, 128).Put(140, (int)current).Put(144, (int)max).Bytes);
			return true;
		}

		/// <summary>Finds a leaderboard by name (made on first use); the find-result record answers the call.</summary>
		public static gN b(string name)
		{
			ulong handle;
			lock (gate)
			{
				int index = leaderboards.IndexOf(name);
				if (index < 0)
				{
					leaderboards.Add(name);
					index = leaderboards.Count - 1;
				}
				handle = (ulong)index + 1;
			}
			return GR.Complete(new RecordWriter(12).Put(0, handle).Put(8, (byte)1).Bytes);
		}

		/// <summary>
		/// Uploads the local user's score. Method 1 keeps the better of the old and new score,
		/// method 2 always replaces it. The upload record answers the call with the new and old
		/// global rank (1 is best; 0 before the first score).
		/// </summary>
		public static gN A(Source leaderboard, int method, int score, int[] details, int detailCount)
		{
			ulong user = D.DisplayInfo.B().Value;
			bool found;
			bool changed = false;
			int rankBefore = 0, rankAfter = 0;
			lock (gate)
			{
				found = leaderboard.Value >= 1 && leaderboard.Value <= (ulong)leaderboards.Count;
				if (found)
				{
					Dictionary<ulong, int> board;
					if (!scores.TryGetValue(leaderboard.Value, out board))
						scores[leaderboard.Value] = board = new Dictionary<ulong, int>();
					int old;
					bool had = board.TryGetValue(user, out old);
					rankBefore = had ? Rank(board, user) : 0;
					if (!had || method != 1 || score > old)
					{
						changed = !had || old != score;
						board[user] = score;
					}
					rankAfter = Rank(board, user);
				}
			}
			return GR.Complete(new RecordWriter(28).Put(0, (byte)(found ? 1 : 0)).Put(4, leaderboard.Value).Put(12, score).Put(16, (byte)(changed ? 1 : 0)).Put(20, rankAfter).Put(24, rankBefore).Bytes);
		}

		/// <summary>The local user's score and global rank on a leaderboard; false before a first score.</summary>
		public static bool GetLocalEntry(string leaderboardName, out int score, out int rank)
		{
			score = rank = 0;
			lock (gate)
			{
				Dictionary<ulong, int> board;
				int index = leaderboards.IndexOf(leaderboardName);
				ulong user = D.DisplayInfo.B().Value;
				if (index < 0 || !scores.TryGetValue((ulong)index + 1, out board) || !board.TryGetValue(user, out score))
					return false;
				rank = Rank(board, user);
				return true;
			}
		}

		private static int Rank(Dictionary<ulong, int> board, ulong user)
		{
			int score = board[user];
			return 1 + board.Values.Count(other => other > score);
		}

		private static void Know(string name)
		{
			if (!achievements.Contains(name))
				achievements.Add(name);
		}
	}
}
