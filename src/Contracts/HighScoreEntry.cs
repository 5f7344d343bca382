/*
 * One player's named score; its ordering puts higher scores first.
 */
using System;

namespace Contracts
{
	public class HighScoreEntry : IComparable
	{
		public string PlayerName;

		public int Score;

		public HighScoreEntry(string q, int r)
		{
			PlayerName = q;
			Score = r;
		}

		/// <summary>
		/// A null or non-HighScoreEntry argument returns 1, so this entry sorts after it.
		/// </summary>
		public int CompareTo(object q)
		{
			HighScoreEntry hA = q as HighScoreEntry;
			if (hA == null)
			{
				return 1;
			}
			return CompareScores(hA);
		}

		public int CompareScores(HighScoreEntry q)
		{
			if (Score > q.Score)
			{
				return -1;
			}
			if (Score < q.Score)
			{
				return 1;
			}
			return 0;
		}
	}
}
