/*
 * A boolean toggle panel: gaining focus flips the state, and the label reads and writes it as
 * "true" or "false". While the state is on, a ToggledColor fill is drawn behind the children.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Support;
using Contracts;
using Effects;
using Protocols;

namespace Components
{
	internal class ToggleIndicator : StackPanel
	{
		private bool isToggled;

		public Microsoft.Xna.Framework.Color ToggledColor;

		static ToggleIndicator()
		{
			// Lets UI markup set ToggledColor by name as a color value.
			UiParser.RegisterProperty("ToggledColor", (q, r) => (q as ToggleIndicator).ToggledColor = (Microsoft.Xna.Framework.Color)r, UiParser.PropertyType.Color);
		}

		public ToggleIndicator()
		{
			FocusGained += q =>
			{
				ToggleIndicator indicator;
				if (ObjectLookup.TryCast<ToggleIndicator, StackPanel>(q, out indicator))
				{
					indicator.isToggled = !indicator.isToggled;
				}
			};
		}

		public override void SetLabel(string q)
		{
			// Lowercases the text before parsing it, and text that is not a boolean leaves the
			// state unchanged.
			if (bool.TryParse(q.ToLower(), out bool flag))
			{
				isToggled = flag;
			}
		}

		public override string GetLabel()
		{
			if (!isToggled)
			{
				return "false";
			}
			return "true";
		}

		public override void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t)
		{
			if (isToggled)
			{
				// The fill starts at the top-left padding corner and covers the arranged size plus
				// padding on all four sides; it is drawn before base.Draw so the children appear
				// on top.
				q.DrawScaledTexture(s - new Vector2(Padding.X, Padding.Y), new Vector2(Padding.X + Padding.Z + ArrangedSize.X, Padding.Y + Padding.W + ArrangedSize.Y), Vector2.Zero, ToggledColor);
			}
			base.Draw(q, r, s, t);
		}
	}
}
