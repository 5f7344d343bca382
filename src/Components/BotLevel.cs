using Entities;
using Layout;

namespace Components
{
	/// <summary>
	/// The endless run for bots-only and endless games while telemetry is on: it reports the mode
	/// its save code names (BotsOnly or EndlessRouge) instead of always EndlessRouge.
	/// </summary>
	public class BotLevel : Game.Terrain.PlayScene
	{
		public BotLevel(TrackMap map, SaveCode saveCode) : base(map, saveCode)
		{
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GetModeSetting().GetGameMode();
		}

		/// <summary>
		/// A bots-only game starts with no players: once the run has started the level fills its
		/// four bot slots (HasOpenSlots) with workers of the bot id and no controller, which
		/// PlaceUnit hands to their planner, each placed into the running round (OnUnitPlaced). With
		/// no player to ping a line, the planners run in manual mode (not IsAutoMode): every task is
		/// open and the track plan follows the train's optimal path.
		/// </summary>
		public override bool StartGame(EntityManager entities, int count, bool force)
		{
			if (!base.StartGame(entities, count, force))
			{
				return false;
			}
			for (int index = 0; GetModeSetting().GetGameMode() == GameEngine.GameMode.BotsOnly && index < 4; index++)
			{
				Gameplay.Worker bot = SpawnUnit(index, Profiles.AssetLibrary.LevelCount, null);
				bot.stateMachine.IsAutoMode = false;
				OnUnitPlaced(bot);
			}
			return true;
		}
	}
}
