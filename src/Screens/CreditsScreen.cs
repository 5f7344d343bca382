using Effects;
using GameEngine;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Statistics;

namespace Screens
{
	/// <summary>
	/// The credits opened from the settings: the developer, publisher, audio and font credits in
	/// the current language, under the credits title, closed with back.
	/// </summary>
	public class CreditsScreen : OptInPanel
	{
		private static readonly Strings.Instance[] Parts =
		{
			Strings.Instance.DeveloperCredits,
			Strings.Instance.PublisherCredits,
			Strings.Instance.AudioCredits,
			Strings.Instance.FontCredits
		};

		public CreditsScreen() : base(BuildContent())
		{
		}

		private static StackPanel BuildContent()
		{
			StackPanel texts = new StackPanel();
			foreach (Strings.Instance part in Parts)
			{
				((ContainerBase)texts).AddChild(MenuFactory2.CreateTextBlock(Strings.GetText(part), 0.8f, 1f));
			}

			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(Strings.GetText(Strings.Instance.Credits), false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), MenuFactory2.PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(texts, null, null, MenuFactory2.OverlayColor, null, true, true, null, null, null, 0.4f, null, null);
			return (StackPanel)body.WithStyle(MenuFactory2.BuildBackMenu(), null, null, null, null, null, null, null, null, null, null, null, null);
		}
	}
}
