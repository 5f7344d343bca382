/*
 * Layout spacer with no drawn output that, once arranged, splits the available width by a fixed
 * ratio. The ratio share becomes its own width and the remainder becomes trailing spacing. For a
 * width of 200 and a ratio of 0.25, the result is 50 and 150.
 */
using System;
using LayoutContext = Statistics.LayoutElement.LayoutContext;
namespace Interop2
{
    internal class AxisBlendControl : Statistics.LayoutElement
    {
        public override Microsoft.Xna.Framework.Vector2 Measure(LayoutContext context)
        {
            return new Microsoft.Xna.Framework.Vector2(0f, 0f);
        }

        public override bool ArrangeHorizontal(float availableWidth)
        {
            if (!IsArranged)
            {
                // Until the element is arranged it reports failure and leaves its sizes as they
                // are.
                return false;
            }
            ArrangedSize.X = availableWidth * blendRatio;
            Spacing.Z = availableWidth * (1f - blendRatio);
            return true;
        }

        public override void Draw(Contracts.OverlayRenderer renderer, Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Vector2 position, float alpha)
        {
        }

        public AxisBlendControl(float ratio)
        {
            Orientation = GameEngine.AxisMatch.Horizontal;
            // Clamps the ratio to the 0–1 range, so 1.5 becomes 1 and -0.2 becomes 0.
            blendRatio = Math.Max(0f, Math.Min(1f, ratio));
        }

        private float blendRatio;
    }
}
