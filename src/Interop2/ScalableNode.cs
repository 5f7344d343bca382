/*
 * Draws a texture entry scaled to a height of Scale while keeping its aspect ratio, or reserves a
 * square with sides of Scale when there is no texture.
 */
using System;
using Contracts;
using Discord;
using Protocols;
using Statistics;
using Microsoft.Xna.Framework;

namespace Interop2 {
    internal class ScalableNode : LayoutElement {
        protected Entry Texture;

        public float Scale;

        static ScalableNode() {
            UiParser.RegisterProperty("Scale", (element, value) => (element as ScalableNode).Scale = (float)value, UiParser.PropertyType.Float);
        }

        /// <summary>
        /// Used by subclasses that call the base constructor with no arguments; Texture stays null
        /// and Scale stays 0 until they are set.
        /// </summary>
        protected ScalableNode() {
        }

        public ScalableNode(Entry texture = null, float scale = 1f) {
            this.Texture = texture;
            this.Scale = scale;
        }

        public override Vector2 Measure(LayoutElement.LayoutContext context) {
            if (this.Texture == null) {
                return new Vector2(this.Scale, this.Scale);
            }
            // The height becomes Scale and the width follows the aspect ratio: a 128 × 64 texture
            // with Scale 0.1 measures 0.2 × 0.1.
            return this.Scale / this.Texture.GetHeight() * new Vector2((float)this.Texture.GetWidth(), (float)this.Texture.GetHeight());
        }

        public override void Draw(OverlayRenderer overlay, GameTime gameTime, Vector2 position, float alpha) {
            if (this.Texture != null && !this.Texture.GetTexture().IsDisposed) {
                // The smaller of the two ratios fits the sprite inside the arranged box without
                // stretching it.
                overlay.DrawSprite(this.Texture, position, Math.Min(this.ArrangedSize.Y / this.Texture.GetHeight(), this.ArrangedSize.X / this.Texture.GetWidth()), Color.White * alpha, 1f, Flags2.Option1);
            }
        }
    }
}
