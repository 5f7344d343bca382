using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Statistics
{
	/// <summary>
	/// Statistics management for more than one player.
	/// </summary>
	public class StatisticsRegistry
	{
		private class PositionTracker { private Vector3 position; public Vector3 Position { get { return position; } private set { position = value; } } public void UpdateFromEntity(Gameplay.Worker worker) { this.Position = worker.WorldPosition; } }
		
		private Dictionary<SortOrder, Effects.StatisticsRecord> records = new Dictionary<SortOrder, Effects.StatisticsRecord> (Scripting.DelegateEqualityComparer<SortOrder>.Default());
		public const int DefaultCapacity = 3;
		private Dictionary<Discord.GridPoint2, PositionTracker> positionTrackers;

		/// <summary>
		/// Gets maximum of the given stat over all players.
		/// </summary>
		/// <returns>The maximum of the given stat over all players.</returns>
		/// <param name="stat">Statistic name.</param>
		public float GetMax(GameEngine.StatisticsType stat)
		{
			float max = 0.0f;
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				float value = entry.Value.GetStatisticValue(stat);
				if(value > max) max = value;
			}
			return max;
		}

		/// <summary>
		/// Gets minimum of the given stat over all players.
		/// </summary>
		/// <returns>Minimum of the given stat over all players.</returns>
		/// <param name="stat">Statistic name.</param>
		public float GetMin(GameEngine.StatisticsType stat) {
      float min = float.PositiveInfinity;
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				float value = entry.Value.GetStatisticValue(stat);
				if(value < min) min = value;
			}
			return min;
		}

		/// <summary>
		/// Adds a player to hold statistics for.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <returns>A new statistic object.</returns>
		public Effects.StatisticsRecord AddEntity(SortOrder player) {
      Effects.StatisticsRecord record = new Effects.StatisticsRecord();
			records.Add(player, record);
			return record;
		}

		/// <summary>
		/// Raises the stat of the worker's key for all players.
		/// </summary>
		/// <param name="worker">Worker.</param>
		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void UpdateMaxAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.MaxAtPosition(worker, stat, value);
			}
		}

    /// <summary>
		/// Raises the stat of the key for all players.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void UpdateMaxAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
      foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.MaxAtKey(key, stat, value);
			}
		}

    /// <summary>
		/// Increases the stat of the worker's key for all players.
		/// </summary>
		/// <param name="worker">Worker.</param>
		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void UpdateAddAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.AddAtPosition(worker, stat, value);
			}
		}

    /// <summary>
		/// Increases the stat of the key for all players.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void UpdateAddAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
      foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.AddAtKey(key, stat, value);
			}
		}

		/// <summary>
		/// Sets the stat of the worker's key for all players.
		/// </summary>
		/// <param name="worker">Worker.</param>
		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void SetAtPosition(Gameplay.Worker worker, GameEngine.StatisticsType stat, float value) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.SetAtPosition(worker, stat, value);
			}
		}

		public void SetAtKey(Discord.GridPoint2 key, GameEngine.StatisticsType stat, float value) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.SetAtKey(key, stat, value);
			}
		}

		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void UpdateGlobalMax(GameEngine.StatisticsType stat, float value) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.SetStatisticIfHigher(stat, value);
			}
		}

		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
    public void UpdateGlobalAdd(GameEngine.StatisticsType stat, float value) {
      foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.AddStatistic(stat, value);
			}
		}

		/// <param name="stat">Statistics tag.</param>
		/// <param name="value">Value.</param>
		public void SetGlobal(GameEngine.StatisticsType stat, float value) {
      foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				entry.Value.SetStatistic(stat, value);
			}
		}

		/// <summary>
		/// Remove information for one player.
		/// </summary>
		/// <param name="player">Player.</param>
		public void Remove(SortOrder player) {
			records.Remove(player);
		}

		/// <summary>
		/// Adds a player to hold statistics for. If the player already exists, the current statistics will be reset.
		/// </summary>
		/// <param name="player">Player.</param>
		/// <returns>The statistic object of the player.</returns>
		public Effects.StatisticsRecord ResetAndGet(SortOrder player) {
			if(records.ContainsKey(player)) {
				records[player].Clear();
				return records[player];
			} else {
				return AddEntity(player);
			}
		}

		/// <summary>
		/// Clear statistics.
		/// </summary>
		public void Clear() {
			records.Clear();
		}

		/// <summary>
		/// Gets the stat for the specified player.
		/// </summary>
		/// <returns>The stat.</returns>
		/// <param name="player">Player.</param>
		public Effects.StatisticsRecord Find(SortOrder player) {
			if(records.ContainsKey(player))
				return records[player];
			return null;
		}

		internal bool HasDifference(GameEngine.StatisticsType stat, float reference, float tolerance) {
			foreach(System.Collections.Generic.KeyValuePair<SortOrder, Effects.StatisticsRecord> entry in records)
			{
				float value = entry.Value.GetStatisticValue(stat);
        if(System.Math.Abs(reference - value) > tolerance) {
          return true;
        }
			}
			return false;
		}
	}
}
