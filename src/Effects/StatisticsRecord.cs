using System;
using System.Collections.Generic;
using GameEngine;

namespace Effects
{
	/// <summary>
	/// Statistics of one player, kept globally and per key.
	/// </summary>
	public class StatisticsRecord : Profiles.IStatisticsTracker, Statistics.IStatisticsStore
	{
		private Dictionary<GameEngine.StatisticsType, float> globalStats = new Dictionary<GameEngine.StatisticsType, float>(Scripting.DelegateEqualityComparer<GameEngine.StatisticsType>.Default());
		private Dictionary<Discord.GridPoint2, Dictionary<GameEngine.StatisticsType, float>> statsByKey = new Dictionary<Discord.GridPoint2, Dictionary<GameEngine.StatisticsType, float>> (Scripting.DelegateEqualityComparer<Discord.GridPoint2>.Default());

		/// <summary>
		/// Gets the sum of the given stat over all keys of the current level.
		/// </summary>
		/// <returns>The sum.</returns>
		/// <param name="stat">Stat.</param>
    public float SumForCurrentLevel(GameEngine.StatisticsType stat) {
      int level = Statistics.GameApp.GetActiveScreen().GetLocalPlayerIndex();
      float sum = 0.0f;
			foreach(System.Collections.Generic.KeyValuePair<Discord.GridPoint2, System.Collections.Generic.Dictionary<GameEngine.StatisticsType, float>> entry in statsByKey) {
        if(entry.Key.X == level) {
          sum += this.GetAtKey(entry.Key, stat);
        }
      }
			return sum;
		}

		/// <summary>
		/// Gets the global stat.
		/// </summary>
		/// <returns>The stat.</returns>
		/// <param name="stat">Name.</param>
		public float GetStatisticValue(GameEngine.StatisticsType stat) {
			if(globalStats.ContainsKey(stat))
				return globalStats[stat];
			else 
				return 0;
		}

		/// <summary>
		/// Gets the stat for the key of the specified worker.
		/// </summary>
		/// <returns>The stat.</returns>
		/// <param name="worker">Worker.</param>
		/// <param name="stat">Name.</param>
		public float GetAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat) {
      int level = ((Scripting.Context)worker).Slots.GetOrDefault2(-1, (Scripting.Context)worker);
      return GetAtKey((Discord.GridPoint2)PairFactory.Create<int, int>(level, worker.GetToolIndex()), stat);
		}

		/// <summary>
		/// Gets the stat for the specified key.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="stat">Name.</param>
		public float GetAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat) {
			EnsureKey(key);
      Dictionary<GameEngine.StatisticsType, float> stats = statsByKey[key];
      if(!stats.ContainsKey(stat))
        return 0;
			return stats[stat];
		}


    /// <summary>
		/// Raises the stat for the key of the specified worker to the value if it is higher.
		/// </summary>
		/// <param name="worker">Worker.</param>
		/// <param name="stat">Name.</param>
		/// <param name="value">Value.</param>
		public void MaxAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
      Pair<int, int> key = PairFactory.Create<int, int>(((Scripting.Context)worker).Slots.GetOrDefault2(-1, (Scripting.Context)worker), worker.GetToolIndex());
      MaxAtKey((Discord.GridPoint2)key, stat, value);
		}

		/// <summary>
		/// Raises the stat for the key to the value if it is higher.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="stat">Name.</param>
		/// <param name="value">Value.</param>
		public void MaxAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
      if(GetAtKey(key, stat) < value) {
        EnsureKey(key);
        statsByKey[key][stat] = value;
      }
      SetStatisticIfHigher(stat, value);
		}

    public void AddAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
      Pair<int, int> key = PairFactory.Create<int, int>(((Scripting.Context)worker).Slots.GetOrDefault2(-1, (Scripting.Context)worker), worker.GetToolIndex());
      AddAtKey((Discord.GridPoint2)key, stat, value);
		}

    public void AddAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
      this.EnsureKey(key);
      if(statsByKey[key].ContainsKey(stat))
        statsByKey[key][stat] += value;
      else
        statsByKey[key][stat] = value;
      this.AddStatistic(stat, value);
		}

    public void SetAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
      Pair<int, int> key = PairFactory.Create<int, int>(((Scripting.Context)worker).Slots.GetOrDefault2(-1, (Scripting.Context)worker), worker.GetToolIndex());
      SetAtKey((Discord.GridPoint2)key, stat, value);
		}

    public void SetAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
      this.EnsureKey(key);
      statsByKey[key][stat] = value;
			SetStatistic(stat, value);
    }

    /// <summary>
		/// Raises the global stat to the value if it is higher.
		/// </summary>
		/// <param name="stat">Name.</param>
		/// <param name="value">Value.</param>
		public void SetStatisticIfHigher(GameEngine.StatisticsType stat, float value) {
			if(GetStatisticValue(stat) < value) {
        globalStats[stat] = value;
      }
		}

    /// <summary>
		/// Adds the value to the global stat.
		/// </summary>
		/// <param name="stat">Name.</param>
		/// <param name="value">Value.</param>
    public void AddStatistic(GameEngine.StatisticsType stat, float value) {
      if(globalStats.ContainsKey(stat))
        globalStats[stat] += value;
      else
        globalStats[stat] = value;
    }

    /// <summary>
		/// Sets the global stat.
		/// </summary>
		/// <param name="stat">Name.</param>
		/// <param name="value">Value.</param>
		public void SetStatistic(GameEngine.StatisticsType stat, float value) {
      globalStats[stat] = value;
    }

		/// <summary>
		/// Counts the keys whose stat is positive.
		/// </summary>
		/// <returns>Count of keys with a positive stat.</returns>
		/// <param name="stat">Stat.</param>
		public int CountPositive(GameEngine.StatisticsType stat) {
			return CountMatching(stat, value => value > 0);
		}

		/// <summary>
		/// Counts the keys whose stat matches the predicate.
		/// </summary>
		/// <returns>Count of keys whose stat matches the predicate.</returns>
		/// <param name="stat">Stat.</param>
		/// <param name="predicate">Predicate.</param>
		public int CountMatching(GameEngine.StatisticsType stat, System.Func<float, bool> predicate) {
			int count = 0;
			foreach(Discord.GridPoint2 key in statsByKey.Keys)
			{
				Dictionary<GameEngine.StatisticsType, float> stats = statsByKey[key];
        float value = 0;
        if(stats.ContainsKey(stat)) {
          value = stats[stat];
        }
				if(predicate(value))
					count++;
			}
			return count;
		}

		/// <summary>
		/// Gets the maximum stat over all keys, optionally only of the current level.
		/// </summary>
		/// <returns>The maximum.</returns>
		/// <param name="stat">Stat.</param>
		/// <param name="currentLevelOnly">Whether only keys of the current level count.</param>
    public float GetMaximum(GameEngine.StatisticsType stat, bool currentLevelOnly = false) {
			int level = Statistics.GameApp.GetActiveScreen().GetLocalPlayerIndex();
			float max = float.MinValue;
			foreach(Discord.GridPoint2 key in statsByKey.Keys)
        if(!currentLevelOnly || level == key.X) {
          if(statsByKey[key].ContainsKey(stat)) {
            max = System.Math.Max(max, statsByKey[key][stat]);
          }
        }
			return max;
		}

		/// <summary>
		/// Gets the list of all entries for the given statistic in the current level.
		/// </summary>
		/// <returns>The list.</returns>
		/// <param name="stat">Statistic.</param>
		public System.Collections.Generic.List<float> GetValuesForCurrentLevel(GameEngine.StatisticsType stat) {
			System.Collections.Generic.List<float> values = new System.Collections.Generic.List<float>();
      int level = Statistics.GameApp.GetActiveScreen().GetLocalPlayerIndex();
			foreach(Discord.GridPoint2 key in statsByKey.Keys)
				if(level == key.X && statsByKey[key].ContainsKey(stat))
					values.Add (statsByKey[key][stat]);
			return values;
		}
		
		/// <summary>
		/// Clears all statistics.
		/// </summary>
		public void Clear() {
			globalStats.Clear();
      statsByKey.Clear();
		}

    /// <summary>
		/// Gets the statistics of every key.
		/// </summary>
		/// <returns>The list.</returns>
		public System.Collections.Generic.List<Dictionary<GameEngine.StatisticsType, float>> GetAllStatsByKey() {
			System.Collections.Generic.List<Dictionary<GameEngine.StatisticsType, float>> list = new System.Collections.Generic.List<Dictionary<GameEngine.StatisticsType, float>>();
			foreach(System.Collections.Generic.KeyValuePair<Discord.GridPoint2, System.Collections.Generic.Dictionary<GameEngine.StatisticsType, float>> entry in statsByKey)
				list.Add(entry.Value);
			return list;
		}

    /// <summary>
		/// Gets the global statistics.
		/// </summary>
		/// <returns>The global statistics.</returns>
		public Dictionary<GameEngine.StatisticsType, float> GetGlobalStats() {
      return globalStats;
		}

		/// <summary>
		/// Registers the key if it is missing.
		/// </summary>
		/// <param name="key">Key.</param>
		private void EnsureKey(Discord.GridPoint2 key) {
			if(!statsByKey.ContainsKey(key)) {
				statsByKey.Add(key, new Dictionary<GameEngine.StatisticsType, float> (Scripting.DelegateEqualityComparer<GameEngine.StatisticsType>.Default()));
			}
		}
	}
}
