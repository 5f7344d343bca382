/*
 * Builds the progress menu from an overall progress bar and two buttons. One button opens
 * CharacterProgressScreen and the other, for wagon progress, opens OpeningScreen. The start
 * handler returns to MainMenuScreen, and the NavigateTo override just passes through to the base.
 */
using Contracts;
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Screens
{
	public class ProgressMenuScreen : GameModeBase
	{
		public ProgressMenuScreen() : base(Switch.Off)
		{
		}

		public override void BuildItems()
		{
			var menu = new MenuBuilder();
			menu.Add(new OverallProgressBar());
			menu.Add(new BackActionButton(Strings.Instance.CharacterProgress, null, OpenCharacterProgress, Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));
			menu.Add(new BackActionButton(Strings.Instance.WagonProgress, null, OpenWagonProgress, Hint.Alignment.BrM, Axis.Option0, Switch.Off, null, true, false));

			menu.Attach(this);
			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new MainMenuScreen());
			}, false);
			SetNetworked(false);
		}

		public override void NavigateTo(UpdateContext context, GameModeBase next)
		{
			base.NavigateTo(context, next);
		}

		private void OpenCharacterProgress(UpdateContext context, Worker worker)
		{
			NavigateTo(context, new CharacterProgressScreen());
		}

		private void OpenWagonProgress(UpdateContext context, Worker worker)
		{
			NavigateTo(context, new OpeningScreen());
		}
	}
}
