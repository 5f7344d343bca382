using Entities;
using Layout;

namespace Components
{
	/// <summary>
	/// The Halloween event run: the endless rules, reported as GameMode.Halloween.
	/// </summary>
	public class HalloweenLevel : EndlessRougeScene
	{
		public HalloweenLevel(TrackMap map, SaveCode saveCode) : base(map, saveCode)
		{
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.Halloween;
		}
	}
}
