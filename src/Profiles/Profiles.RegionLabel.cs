namespace Profiles {
	using Callbacks;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Contracts;
	using Protocols;
	using Statistics;
	/// <summary>
	/// Text label for a region, with its latency appended when one is known.
	/// </summary>
	public class RegionLabel : LayoutElement {
		SpriteFont font;
		string text = "";
		public RegionLabel(RegionCode region) {
			Padding = new Vector4(0.02f, 0.005f, 0f, 0f);
			font = GameContext.GetCurrent().GetScreenManager().Font();
			text = Strings.GetText(region.Region);
			// The latency is shown only for weights strictly between 0 and 9999. A weight of -1
			// (unknown) or 9999 or more is left off.
			if (region.Weight > 0f && region.Weight < 9999f) {
				text = text + " (" + region.Weight.ToString() + "ms)";
			}
		}
		public override Vector2 Measure(LayoutElement.LayoutContext context) {
			Vector2 vector = font.MeasureString(text) * LayoutElement.MinimumStep;
			// Fonts other than the screen manager's MonoFont (the Unicode font) take their height from 0.75 of the
			// line spacing instead of the measured string height.
			if (font != GameContext.GetCurrent().GetScreenManager().MonoFont()) {
				vector.Y = 0.75f * (float)font.LineSpacing * LayoutElement.MinimumStep;
			}
			return vector;
		}
		public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha) {
			renderer.DrawStringAligned(text, position, Vector2.Zero, font, LayoutElement.MinimumStep, Axis.Option0);
		}
	}
}
