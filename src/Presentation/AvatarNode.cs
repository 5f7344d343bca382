/*
 * Shows a 64 × 64 avatar from raw pixel bytes, packed lazily into one shared 2048 × 2048 atlas
 * texture holding 32 × 32 slots. Each instance takes the next slot from a global counter and
 * uploads its pixels on its first draw. After that, the base class draws the atlas region.
 */
using System.Threading;
using GameEngine;
using Contracts;
using Discord;
using Interop2;
using Protocols;
using Statistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Presentation {
    internal class AvatarNode : ScalableNode {
        private static Texture2D atlas;

        private static int instanceCount;

        private const int SlotsPerColumn = 32;

        public const int MaxAtlasSlots = 1024;

        private const int SlotSize = 64;

        private int slotIndex;

        private byte[] pixels;

        static AvatarNode() {
            UiParser.RegisterProperty("ScaleAv", (element, value) => (element as AvatarNode).Scale = (float)value, UiParser.PropertyType.Float);
        }

        public AvatarNode(byte[] pixels) {
            // Only 64 × 64 pixels at 4 bytes each (16384 bytes) are kept; any other length leaves
            // the node with nothing to draw.
            if (pixels != null && pixels.Length != 16384) {
                pixels = null;
            }
            this.Scale = 1f;
            var count = Interlocked.Increment(ref AvatarNode.instanceCount);
            // Slots wrap after MaxAtlasSlots, so the 1025th instance takes slot 0 again.
            this.slotIndex = (count - 1) % MaxAtlasSlots;
            this.pixels = pixels;
        }

        public override Vector2 Measure(LayoutElement.LayoutContext context) {
            // Always a square with sides of Scale, whatever the texture.
            return new Vector2(this.Scale, this.Scale);
        }

        public override void Draw(OverlayRenderer overlay, GameTime gameTime, Vector2 position, float alpha) {
            if (this.Texture == null && this.pixels != null) {
                // Slots fill column by column: slot 40 gives column 1, row 8, so its region starts
                // at (64, 512).
                int column = this.slotIndex / SlotsPerColumn;
                int row = this.slotIndex % SlotsPerColumn;
                var rectangle = new Rectangle(column * SlotSize, row * SlotSize, SlotSize, SlotSize);
                if (AvatarNode.atlas == null) {
                    AvatarNode.atlas = new Texture2D(GameContext.GetCurrent().GetGraphicsDevice(), 2048, 2048);
                }
                AvatarNode.atlas.SetData(0, rectangle, this.pixels, 0, this.pixels.Length);
                this.Texture = new Entry(AvatarNode.atlas, rectangle, new Rectangle(0, 0, SlotSize, SlotSize),
                     "Avatar", false, 1f);
            }
            base.Draw(overlay, gameTime, position, alpha);
        }
    }
}
