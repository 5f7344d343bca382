/*
 * Plays the intro logo sequence and leaves as soon as any unit is present. While there are no
 * units, each expiry of the countdown adds a floating title for the next logo and restarts the
 * timer. The logos run from 1 up to 13, or up to 14 with replays enabled. Any unit leads to the
 * lobby in debug mode, and to the main menu otherwise.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Entities;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
namespace Screens
{
	public class IntroScreen : GameModeBase, IMovement, IUpdatable
	{
		public IntroScreen() : base(Switch.Off)
		{
			if (GameContext.EnableReplays)
			{
				lastLogoIndex = 14;
			}
		}

		public override void BuildItems()
		{
			logoTimer.Start();
		}

		public override void Apply(UpdateContext a)
		{
			if (Removed)
			{
				return;
			}
			if (a.Input.GetUnits().Count > 0)
			{
				if (GameContext.GetCurrent().GetDebugMode())
				{
					NavigateTo(a, new LobbyScreen(false, false, false, true));
				}
				else
				{
					NavigateTo(a, new MainMenuScreen());
				}
			}
			else
			{
				logoTimer.ApplyState(a);
				if (logoTimer.IsExpired && nextLogoIndex <= lastLogoIndex)
				{
					string text = "";
					// With setting Option6, the asset name gets the "_Underwater" suffix, as in
					// Logo_3_Underwater.
					if (GameplayScreen.CurrentSetting() == Kind.Option6)
					{
						text = "_Underwater";
					}
					var s = new FloatingTitle("Logo_" + nextLogoIndex.ToString() + text, Switch.Off, false, true, TitleDuration);
					nextLogoIndex++;

					s.Parent = this;
					s.Position2 = new Vector3(0f, -8.5f, 0f);
					AddChild(s);
					logoTimer.Restart(LogoInterval);
				}
			}
		}

		private const float TitleDuration = 1.5f;
		private const float FadeDuration = 1.5f;

		private Countdown logoTimer = new Countdown(TitleDuration, Priority.Low, null, false);
		private int nextLogoIndex = 1;
		private int lastLogoIndex = 13;
		private const float
			LogoInterval = 0.06f;
	}
}
