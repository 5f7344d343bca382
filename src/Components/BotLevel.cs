using Entities;
using Layout;

namespace Components
{
	/// <summary>
	/// The endless run for bots-only and endless games while telemetry is on: it reports the mode
	/// its save code names (BotsOnly or EndlessRouge) instead of always EndlessRouge.
	/// </summary>
	public class BotLevel : EndlessRougeScene
	{
		public BotLevel(TrackMap map, SaveCode saveCode) : base(map, saveCode)
		{
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GetModeSetting().GetGameMode();
		}
	}
}
