/*
 * Reserves a fixed size, given at construction, in a layout and draws nothing, so it only adds
 * empty space between its neighbours.
 */
using Microsoft.Xna.Framework;
using Statistics;
using Contracts;

namespace Profiles
{
    public class Spacer : LayoutElement
    {
        private Vector2 size;

        public override Vector2 Measure(LayoutContext q)
        {
            return size;
        }

        public Spacer(Vector2 q)
        {
            size = q;
        }

        public override void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t)
        {
        }

    }
}
