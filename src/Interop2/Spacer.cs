/*
 * Draws a small tab of one or two overlay-coloured triangles beside a label, with its size and
 * shape chosen by its alignment flags.
 */
using Microsoft.Xna.Framework;
using GameEngine;
using Contracts;
using Statistics;
using Discord;

namespace Interop2
{
    public class Spacer : LayoutElement
    {
        /// <summary>
        /// Size of one triangle; both Measure and Draw are built from it.
        /// </summary>
        Vector2 BoxPadding = new Vector2(0.025f, 0.025f);


        public Spacer()
        {
            Orientation = GameEngine.AxisMatch.None;

        }

        public override Vector2 Measure(LayoutElement.LayoutContext d)
        {
            // CenterH is checked first, so with both flags set the width doubles, giving 0.05 by
            // 0.025.
            if (Alignment.HasFlag(GameEngine.Align.CenterH))
            {
                return new Vector2(BoxPadding.X * 2, BoxPadding.Y);
            }
            if (Alignment.HasFlag(GameEngine.Align.CenterV))
            {
                return new Vector2(BoxPadding.X, BoxPadding.Y * 2);
            }
            return BoxPadding;
        }

        public override void Draw(OverlayRenderer d, GameTime gameTime, Vector2 panelPos, float globalScale)
        {
            // Two triangles are drawn unless the tab is aligned Left. For Right, the second is
            // offset by BoxPadding.Y, matching the doubled height Measure gives when CenterV is
            // also set. Otherwise it is offset by BoxPadding.X, matching the doubled width from
            // CenterH.
            if (Alignment.HasFlag(Align.Left))
            {
                d.DrawTriangle(panelPos, BoxPadding, Vector2.Zero, MenuFactory2.OverlayColor * globalScale, OverlayRenderer.FlipMode.Horizontal);
            }
            else if (Alignment.HasFlag(Align.Right))
            {
                d.DrawTriangle(panelPos, BoxPadding, Vector2.Zero, MenuFactory2.OverlayColor * globalScale, OverlayRenderer.FlipMode.Both);

                d.DrawTriangle(panelPos, BoxPadding, new Vector2(0, BoxPadding.Y), MenuFactory2.OverlayColor * globalScale, OverlayRenderer.FlipMode.Horizontal);
            }
            else
            {
                d.DrawTriangle(panelPos, BoxPadding, Vector2.Zero, MenuFactory2.OverlayColor * globalScale, OverlayRenderer.FlipMode.None);
                d.DrawTriangle(panelPos, BoxPadding, new Vector2(BoxPadding.X, 0), MenuFactory2.OverlayColor * globalScale, OverlayRenderer.FlipMode.Horizontal);
            }
        }


    }
}
