/*
 * Draws small bars at a world position. The point is projected to screen space, then a 1x1 white
 * texture is stretched and tinted twice: once as a bordered background and once as the fill at a
 * slightly greater layer depth. Draw3 takes its fraction from a running countdown. Draw2 lays out
 * one of four styles: a wide 40x12 bar filled from the left, or tall 10x40 bars whose fill is
 * anchored at the bottom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Discord;
using Profiles;
using App.Contracts;
using Support;

namespace Contracts
{
    public class StatusBar
    {
        public StatusBar(GraphicsDevice graphicsDevice)
        {
            // Every texel is white, so the draw colour alone decides how each rectangle looks.
            this.Pixel = new Texture2D(graphicsDevice, 1, 1);
            Color[] data = new Color[]
            {
                Color.White
            };
            this.Pixel.SetData<Color>(data);
            this.backgroundColor = Color.DimGray;
            this.fillColor = Color.LimeGreen;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected Color GetFillColor()
        {
            return this.fillColor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected Color GetBackgroundColor()
        {
            return this.backgroundColor;
        }

        public void Draw3(OverlayRenderer f, Countdown car, Vector3 pos, BarStyle state, int alpha = 255)
        {
            // The countdown's remaining fraction is drawn, and nothing at all once it stops
            // running.
            float num = car.GetRemainingFraction();
            if (car.IsRunning)
            {
                this.Draw2(f, num, pos, state, alpha);
            }
        }

        public void Draw2(OverlayRenderer f, float percent, Vector3 pos, BarStyle state, int alpha = 255)
        {
            pos = f.TransformPoint(pos);
            // Each rectangle's size comes from its source rectangle times this scale, so the
            // 40-unit bar becomes 0.8 units wide.
            float num = 0.020000001f;
            BarStyle style = state;
            int num2;
            int num3;
            int height;
            int num4;
            int num5;
            switch (style)
            {
                case BarStyle.FillRight:
                    // Fill width is 40 × percent, so 0.5 gives 20. Both rectangles use the centre
                    // of their full size as origin. The 44x16 background is therefore centred on
                    // the point, and the fill starts 2 units inside its left edge and grows
                    // rightward.
                    num2 = (int)(40f * percent);
                    num3 = 40;
                    height = 12;
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num3 + (int)this.Border, height + (int)this.Border), new Color(this.GetBackgroundColor(), alpha), 0f, new Vector2((float)(num3 + (int)this.Border) / 2f, (float)(height + (int)this.Border) / 2f), num, SpriteEffects.None, pos.Z);
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, (int)num2, height), new Color(Color.LimeGreen, alpha), 0f, new Vector2((float)num3 / 2f, (float)height / 2f), num, SpriteEffects.None, pos.Z + 0.001f);
                    break;
                case BarStyle.DrainRight:
                    // Fill height is 40 × (1 − percent), so 0.25 gives 30. An origin Y of height
                    // minus 20 keeps the fill's bottom 20 units below the point, so 30 units span
                    // from 10 above the point to 20 below it.
                    num2 = (int)(40f * (1f - percent));
                    num4 = 10;
                    num5 = 40;
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num4 + (int)this.Border, num5 + (int)this.Border), new Color(this.GetBackgroundColor(), alpha), 0f, new Vector2((float)(num4 + (int)this.Border) / 2f, (float)(num5 + (int)this.Border) / 2f), num, SpriteEffects.None, pos.Z);
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num4, (int)num2), AssetLibrary.PaletteColorOf(71), 0f, new Vector2((float)num4 / 2f, (float)(-(float)num5 / 2 + num2)), num, SpriteEffects.None, pos.Z + 0.001f);
                    break;
                case BarStyle.DrainLeft:
                    // Uses the same geometry as DrainRight, with a gamma-converted palette colour.
                    num2 = (int)(40f * (1f - percent));
                    num4 = 10;
                    num5 = 40;
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num4 + (int)this.Border, num5 + (int)this.Border), new Color(this.GetBackgroundColor(), alpha), 0f, new Vector2((float)(num4 + (int)this.Border) / 2f, (float)(num5 + (int)this.Border) / 2f), num, SpriteEffects.None, pos.Z);
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num4, (int)(num2)), AssetLibrary.ConvertColorToGamma(AssetLibrary.PaletteColorOf(42)), 0f, new Vector2((float)num4 / 2f, (float)(-(float)num5 / 2 + num2)), num, SpriteEffects.None, pos.Z + 0.001f);
                    break;
                case BarStyle.FillLeft:
                    // Uses the same bottom-anchored vertical layout, but the fill grows with
                    // percent instead of shrinking.
                    num2 = (int)(40f * percent);
                    num3 = 10;
                    height = 40;
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num3 + (int)this.Border, height + (int)this.Border), new Color(this.GetBackgroundColor(), alpha), 0f, new Vector2((float)(num3 + (int)this.Border) / 2f, (float)(height + (int)this.Border) / 2f), num, SpriteEffects.None, pos.Z);
                    f.GetSpriteBatch().Draw(this.Pixel, new Vector2(pos.X, pos.Y), new Rectangle(0, 0, num3, (int)(num2)), AssetLibrary.PaletteColorOf(70), 0f, new Vector2((float)num3 / 2f, (float)(-(float)height / 2 + num2)), num, SpriteEffects.None, pos.Z + 0.001f);
                    break;
                // Any other style draws nothing.
                default:
                    break;
            }
        }

        public enum BarStyle
        {
            FillRight,
            DrainRight,
            FillLeft,
            DrainLeft
        }

        protected Texture2D Pixel;

        /// <summary>
        /// Added to both background dimensions, which leaves a 2-unit margin on every side of the
        /// fill area.
        /// </summary>
        protected int Border = 4;

        private readonly Color fillColor;

        private readonly Color backgroundColor;
    }
}
