/*
 * Builds a texture from raw pixel bytes of the given width and height and sizes it through
 * ScalableNode.
 */
using Discord;
using Interop2;
using Protocols;
using Statistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Presentation {
    internal class ScaledBytesNode : ScalableNode {
        private int width;

        private int height;

        private byte[] pixels;

        public float ScaleB;

        static ScaledBytesNode() {
            // Registers ScaleB for the UI parser; the setter writes ScaleB, not Scale.
            UiParser.RegisterProperty("ScaleB", (element, value) => (element as ScaledBytesNode).ScaleB = (float)value, UiParser.PropertyType.Float);
        }

        public ScaledBytesNode(byte[] pixels, int width, int height) {
            this.pixels = pixels;
            this.width = width;
            this.height = height;
        }

        public override Vector2 Measure(LayoutElement.LayoutContext context) {
            // Each Measure call creates and fills a new texture from the stored pixels, and the
            // base class then measures its aspect ratio.
            this.Texture = new Entry(new Texture2D(GameContext.GetCurrent().GetGraphicsDevice(), this.width, this.height), true);
            this.Texture.GetTexture().SetData(this.pixels);
            return base.Measure(context);
        }
    }
}
