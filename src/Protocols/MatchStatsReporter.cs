/*
 * Sends a finished session's stats to the network client when the network, the session, the track
 * map, the level and the unit list all exist. It reports how many workers are alive out of the
 * total.
 */
namespace Protocols {
	using Effects;
	using Entities;
	using Gameplay;
	using Scripting;
	using Statistics;
	public static class MatchStatsReporter {

		public static void ReportMatchResult(Scripting.GameSession session, long millis, bool won, ToolKind tool) {
			if (GameApp.Network == null || session == null)
				return;

			var trackMap = session.FindEntity<TrackMap>();
			var level = session.FindEntity<LevelBase>();
			int num = 0;

			if (trackMap != null && level != null && trackMap.GetUnits() != null) {
				int count = trackMap.GetUnits().Count;

				foreach (Worker worker in trackMap.GetUnits()) {
					if (worker.IsAlive)
						num++;
				}
				// millis / 1000L is integer division before the cast, so 2999 ms is reported as 2
				// seconds.
				GameApp.Network.OnSessionStats(GameContext.GetCurrent().GetGameEvents().Find(SortOrder.Ascending), level.GetModeSetting(), num, count, won, (float)(millis / 1000L), level.GetStartTicks(), level.GetActionCount(), tool);
			}
		}
	}
}
