using System;
using System.Collections.Generic;
using System.Text;
using GameEngine;
using Microsoft.Xna.Framework;
using Statistics;

namespace Interop2
{
	/// <summary>
	/// The player's achievements on this machine, kept in achievements.txt (one name a line). An
	/// unlock is stored at once, announced by a popup and handed to the platform; an unlock the
	/// platform does not take yet is offered again on each Update.
	/// </summary>
	public class ISaveManager
	{
		private const string FileName = "achievements.txt";

		private readonly HashSet<AchievementID> unlocked = new HashSet<AchievementID>();

		private readonly List<AchievementID> unreported = new List<AchievementID>();

		/// <summary>
		/// The achievements unlocked here; the platform adds the ones it knows of.
		/// </summary>
		public HashSet<AchievementID> N()
		{
			return unlocked;
		}

		/// <summary>
		/// Loads the stored achievements; a missing file means none.
		/// </summary>
		public void n()
		{
			if (!GameApp.FileStorage.Exists(FileName).Result)
			{
				return;
			}
			foreach (string line in GameApp.FileStorage.ReadText(FileName).Result.Split('\n'))
			{
				if (Enum.TryParse(line.Trim(), out AchievementID id))
				{
					unlocked.Add(id);
				}
			}
		}

		public void UnlockAchievement(AchievementID id)
		{
			if (unlocked.Add(id))
			{
				Save();
				Profiles.NotificationPopup.ShowAchievement(id);
				unreported.Add(id);
				Update(null);
			}
		}

		/// <summary>
		/// Offers the unlocks the platform has not taken yet.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			for (int i = unreported.Count - 1; i >= 0; i--)
			{
				if (GameApp.Profiler.TryUnlockAchievement(unreported[i]))
				{
					unreported.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Forgets every achievement, here and on the platform.
		/// </summary>
		public void ClearAllStats()
		{
			unlocked.Clear();
			unreported.Clear();
			Save();
			GameApp.Profiler.ResetState();
		}

		private void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (AchievementID id in unlocked)
			{
				text.Append(id.ToString()).Append('\n');
			}
			GameApp.FileStorage.WriteText(FileName, text.ToString());
		}
	}
}
