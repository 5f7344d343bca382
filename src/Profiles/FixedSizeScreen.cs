/*
 * Blueprint renderer with a fixed 1920 by 1020 viewport that passes null to its base constructor
 * and produces no rendered text.
 */
using Support;
using Protocols;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace Profiles
{
    public class FixedSizeScreen : BlueprintRenderer {
        public FixedSizeScreen() : base(null) { }

        public override int ViewportWidth
        {
            get { return 1920; }
        }

        public override int ViewportHeight
        {
            get { return 1020; }
        }

        public override Entry RenderText(SpriteFont font, string text, Color color, float size = 1f, List<Entry> star = null)
        {
            // Callers always receive null here, so they must handle a missing entry.
            return null;
        }
    }
}
