using Effects;
using GameEngine;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Statistics;

namespace Screens
{
	/// <summary>
	/// The information page of the main menu's corner button. The main menu clears the screens
	/// before it opens this one, so closing it (with back) brings the main menu back, with the
	/// local players' workers spawned as the settings menu's rebuild does: their controllers stay
	/// taken by their sessions, so the join button would not bring them back.
	/// </summary>
	public class InfoScreen : OptInPanel
	{
		public InfoScreen() : base(BuildContent())
		{
			OnClosed += ReturnToMainMenu;
		}

		private static StackPanel BuildContent()
		{
			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(Strings.GetText(Strings.Instance.Info), false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), MenuFactory2.PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(MenuFactory2.CreateTextBlock(Strings.GetText(Strings.Instance.MoreInfo), 0.8f, 1f), null, null, MenuFactory2.OverlayColor, null, true, true, null, null, null, 0.4f, null, null);
			return (StackPanel)body.WithStyle(MenuFactory2.BuildBackMenu(), null, null, null, null, null, null, null, null, null, null, null, null);
		}

		private void ReturnToMainMenu()
		{
			GameContext.GetCurrent().GetRenderer().AddScreen(new GameplayScreen(new MainMenuScreen(), true));
		}
	}
}
