/*
 * Draws a cell that carries two extra strings and, when its parent panel selects it, draws four
 * corner brackets inside its bounds. A caption, if set, is drawn offset up and to the left of the
 * top-left corner. The detail and tooltip strings are exposed by hiding the base
 * GetHorizontalSpace and GetVerticalSpace.
 */
using Contracts;
using Protocols;
using Statistics;
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Components {
    internal class TextLabelNode : StackPanel {
        private readonly string detail;

        private string caption;
        private readonly string tooltip;
        public float CornerSize;

        /// <summary>
        /// Taken from the current game context when the node is constructed.
        /// </summary>
        private SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();

        private static float lineWidth = 0.0037037036f;

        public TextLabelNode(string caption = null, string detail = "", string tooltip = null) {
            this.caption = caption;
            this.detail = detail;
            this.tooltip = tooltip;
        }

        /// <summary>
        /// Declared with new, so only calls made through a TextLabelNode reference get this string.
        /// Calls through a LayoutElement still get the layout size.
        /// </summary>
        public new string GetHorizontalSpace() {
            return this.detail;
        }

        public new string GetVerticalSpace() {
            return this.tooltip;
        }

        /// <summary>
        /// Draws an L shape from the corner: a horizontal arm of length width and a vertical arm of
        /// length height, with their signs choosing the direction. Each arm is shifted half a line
        /// width inward, so the stroke lies inside the edge and starts exactly at the corner.
        /// </summary>
        private void DrawCorner(OverlayRenderer overlay, Vector2 corner, float width, float height) {
            corner.X += width > 0f ? lineWidth / 2f : -lineWidth / 2f;
            corner.Y += height > 0f ? lineWidth / 2f : -lineWidth / 2f;
            Vector2 start = corner;
            start.X -= width > 0f ? lineWidth / 2f : -lineWidth / 2f;
            Vector2 end = start;
            end.X += width;
            overlay.DrawLine(end, start, lineWidth, Vector2.Zero, Color.White);
            start = corner;
            start.Y -= height > 0f ? lineWidth / 2f : -lineWidth / 2f;
            end = start;
            end.Y += height;
            overlay.DrawLine(end, start, lineWidth, Vector2.Zero, Color.White);
        }

        public override void Draw(OverlayRenderer overlay, GameTime gameTime, Vector2 position, float alpha) {
            base.Draw(overlay, gameTime, position, alpha);
            if ((this.Parent as StackPanel)?.SelectedElement == this) {
                // The arms point inward: positive sizes are used at the top-left, and sizes are
                // negated along an axis for corners on the far side.
                this.DrawCorner(overlay, position, this.CornerSize, this.CornerSize);
                Vector2 topRight = position;
                topRight.X += this.ArrangedSize.X;
                this.DrawCorner(overlay, topRight, -this.CornerSize, this.CornerSize);

                Vector2 bottomLeft = position;
                bottomLeft.Y += this.ArrangedSize.Y;
                this.DrawCorner(overlay, bottomLeft, this.CornerSize, -this.CornerSize);

                this.DrawCorner(overlay, position + this.ArrangedSize, -this.CornerSize, -this.CornerSize);
            }
            if (!string.IsNullOrEmpty(this.caption)) {
                // The caption is pulled up and left by a third of its scaled size, so it overlaps
                // the top-left corner.
                Vector2 captionSize = LanguageExtensions.MeasureText(this.font, this.caption) * MinimumStep;
                overlay.DrawStringAlignedColored(this.caption, position - captionSize / 3f, Vector2.Zero,
                    this.font, MinimumStep,
                    Color.White *
                            alpha, Axis.Option0);
            }
        }
    }
}
