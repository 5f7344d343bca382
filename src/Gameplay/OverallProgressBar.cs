/*
 * Shows combined progress as a whole percent out of 100. A combined value of 0.456 becomes 45,
 * because the cast truncates.
 */
using Profiles;
using Protocols;
using Screens;
using Scripting;

namespace Gameplay
{
	public class OverallProgressBar : ScaledWidget
	{
		public OverallProgressBar() : base(!GameplayScreen.IsSettingEnabled(), 12f, 1.5f, Strings.GetText(Strings.Instance.OverallProgress), Switch.Off)
		{
			var progress = GameContext.GetCurrent().GetMenuController();

			base.MinBarWidth = 3.5f;
			SetProgress((int)(progress.GetCombinedProgress() * 100.0f), 100);
		}
	}
}
