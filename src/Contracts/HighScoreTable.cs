/*
 * Keeps a ranked score list for each save code, player count and special-track flag, stored as a
 * text file through GameApp.FileStorage. Callers set the count and flag, call Load, then call
 * AddScore and Save. Load reads only once, so a file name changed afterwards is not read. Instance
 * points at the table constructed last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Discord;
using Layout;
using Protocols;
using Statistics;

namespace Contracts
{
	public class HighScoreTable
	{
		private bool loaded;

		private const char EntrySeparator = '|';

		private const char FieldSeparator = '¦';

		public static HighScoreTable Instance;

		private List<HighScoreEntry> entries;

		private SaveCode saveCode;

		private string fileName;

		public int LastRank { get; set; } = -1;

		public int LastScore { get; set; } = -1;

		public bool Submitted { get; set; }

		public int BestScore { get; set; } = -1;

		public int HighlightIndex { get; set; } = -1;

		public SaveCode GameMode
		{
			get
			{
				return saveCode;
			}
		}

		public HighScoreTable(SaveCode q)
		{
			saveCode = q;
			fileName = "highscore_" + q.ToString() + ".txt";
			entries = new List<HighScoreEntry>();
			Instance = this;
		}

		private int playerCount = -1;

		private bool hasSpecialTrack;

		/// <summary>
		/// A team count above 0 keeps its own file, so solo runs (-1) are ranked apart from team
		/// scores. Set before Load.
		/// </summary>
		public void SetPlayerCount(int count)
		{
			playerCount = count;
			UpdateFileName();
		}

		/// <summary>
		/// Runs with the special track keep a file of their own. Set before Load.
		/// </summary>
		public void SetHasSpecialTrack(bool value)
		{
			hasSpecialTrack = value;
			UpdateFileName();
		}

		private void UpdateFileName()
		{
			fileName = "highscore_" + saveCode.ToString() + (playerCount > 0 ? "_" + playerCount : "") + (hasSpecialTrack ? "_special" : "") + ".txt";
		}

		public int EntryCount()
		{
			return entries.Count;
		}

		/// <summary>
		/// The entries in rank order, best first.
		/// </summary>
		public IReadOnlyList<HighScoreEntry> GetEntries()
		{
			return entries;
		}

		/// <summary>
		/// Classic tables stay highest first, and Quick tables, whose scores are formatted as
		/// times, stay lowest first. Equal scores go after existing ones: in Classic, [50,30] plus
		/// 30 finds no index where 30 &gt; 30, so it is appended at 2.
		/// </summary>
		public void AddScore(string q, int r)
		{
			HighScoreEntry hA = new HighScoreEntry(q, r);
			LastScore = r;
			bool flag = false;
			if (IsClassic())
			{
				for (int i = 0; i < entries.Count; i++)
				{
					HighScoreEntry hA2 = entries[i];
					if (hA.Score > hA2.Score)
					{
						flag = true;
						LastRank = i;
						entries.Insert(i, hA);
						break;
					}
				}
			}
			else
			{
				// Walks from the end and inserts at the first index whose score is greater than the
				// new one. The list has to stay sorted for this to be correct.
				for (int num = entries.Count - 1; num >= 0; num--)
				{
					HighScoreEntry hA3 = entries[num];
					// Example: [10,20,30] plus 25 stops at num 2, since 25 < 30 and 25 >= 20,
					// giving [10,20,25,30] with LastRank 2.
					if (hA.Score < hA3.Score && (num == 0 || hA.Score >= entries[num - 1].Score))
					{
						flag = true;
						LastRank = num;
						entries.Insert(num, hA);
						break;
					}
				}
			}
			// Reached for an empty list or when the new score ranks last, so the entry is appended
			// and ranked at the end.
			if (!flag)
			{
				LastRank = entries.Count;
				entries.Add(hA);
			}
			// entries[0] is the best entry by the table's order: highest in Classic, lowest in
			// Quick.
			BestScore = entries[0].Score;
		}

		public string FormatScore(int q)
		{
			if (IsQuick())
			{
				return TimeFormatter.FormatMinutes(q);
			}
			return q.ToString();
		}

		public bool IsQuick()
		{
			if (saveCode.GetGameMode() == GameEngine.GameMode.Quick)
			{
				return true;
			}
			return false;
		}

		public bool IsClassic()
		{
			return !IsQuick();
		}

		/// <summary>
		/// Without FileStorage it returns before loaded is set, so a later call tries again.
		/// Entries that are read are appended to the current list, and .Result blocks until each
		/// storage task finishes.
		/// </summary>
		public void Load()
		{
			if (GameApp.FileStorage == null)
			{
				return;
			}
			if (!loaded)
			{
				bool flag = GameApp.FileStorage.Exists(fileName).Result;
				string text = string.Empty;
				if (flag)
				{
					try
					{
						text = GameApp.FileStorage.ReadText(fileName).Result;
					}
					catch (Exception obj)
					{
						Log.Write("Could not save highscore: " + obj.ToString(), Log.LogLevel.Info);
					}
				}
				// Empty pieces, such as the one after the trailing '|' that Save writes, are
				// skipped. Every other piece needs a name, '¦' and an integer for the parse to
				// succeed.
				string[] array = text.Split(EntrySeparator);
				foreach (string text2 in array)
				{
					if (text2.Length > 0)
					{
						string[] array2 = text2.Split('¦');
						string q = array2[0];
						int r = int.Parse(array2[1]);
						entries.Add(new HighScoreEntry(q, r));
					}
				}
				loaded = true;
			}
		}

		public void Save()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (HighScoreEntry item in entries)
			{
				stringBuilder.Append(item.PlayerName);
				stringBuilder.Append('¦');
				stringBuilder.Append(item.Score);
				stringBuilder.Append('|');
			}
			GameApp.FileStorage?.WriteText(fileName, stringBuilder.ToString());
		}

		public void Clear()
		{
			entries = new List<HighScoreEntry>();
			Save();
		}
	}
}
