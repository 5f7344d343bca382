/*
 * Bundles the game mode, update context and statistics tracker passed per step.
 */
namespace Rendering
{
	public class StepContext
	{
		public GameEngine.GameMode Mode;
		public Statistics.UpdateContext World;

		public Profiles.IStatisticsTracker Scene;
	}
}
