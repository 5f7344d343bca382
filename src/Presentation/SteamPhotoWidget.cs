/*
 * Draws a user's avatar as a square layout element. GetHorizontalSpace, called from
 * SteamPlatform's static constructor, registers a "SteamPhoto" element factory and an
 * "IconScaleSteam" float property with UiParser. Update loads the image lazily, on the first call
 * where SteamFriends.a(user, false) returns false. LoadImage always leaves image set, with real
 * pixels or a 1x1 fallback, so it runs at most once per widget.
 */
using System;
using Records.Interop;
using Protocols;
using Statistics;
using Callbacks;
using Contracts;
using Discord;
using D;
using c;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Presentation
{
    public class SteamPhotoWidget : LayoutElement
    {
        public float IconScale = 0.04f;
        private ViewHandle user;
        private Entry image;

        public new static void GetHorizontalSpace()
        {
            UiParser.GetStaticElementFactories().Add("SteamPhoto", args =>
            {
                string text = args[0];
                // The prefix is six characters, so "STEAM_76" becomes "76" and then handle 76.
                // Text without the prefix is parsed as it stands, and any non-numeric result makes
                // the factory return null.
                if (text.StartsWith("STEAM_"))
                {
                    text = text.Substring(6);
                }
                ulong a;
                if (ulong.TryParse(text, out a))
                {
                    return new SteamPhotoWidget((ViewHandle)a);
                }
                return null;
            });
            UiParser.RegisterProperty("IconScaleSteam", (element, value) =>
            {
                if (element is SteamPhotoWidget)
                {
                    ((SteamPhotoWidget)element).IconScale = (float)value;
                }
            }, UiParser.PropertyType.Float);
        }
        public SteamPhotoWidget(ViewHandle user)
        {
            this.user = user;
        }
        private void LoadImage()
        {
            Texture2D t = null;
            try
            {
                if (!SteamFriends.a(user, true))
                {
                    var imageID = SteamFriends.f(user);
                    // Values of zero or below skip the pixel copy and go to the 1x1 fallback.
                    if (imageID > 0)
                    {
                        uint width, height;
                        FrameCapture.A(imageID, out width, out height);
                        t = new RenderTarget2D(GameContext.GetCurrent().GetGraphicsDevice(), (int)width, (int)height);
                        // Four bytes per pixel, so a 64x64 image needs a 16384-byte buffer.
                        byte[] icon_buffer = new byte[(int)(width * height) * 4];
                        // Only a successful copy returns here. A failed copy, a thrown exception
                        // or SteamFriends.a returning true all reach the fallback below, which
                        // replaces t.
                        if (FrameCapture.A(imageID, icon_buffer, icon_buffer.Length))
                        {
                            t.SetData(icon_buffer);
                            image = new Entry(t, new Rectangle(0, 0, t.Width, t.Height), new Rectangle(0, 0, t.Width, t.Height), "", true, 1f);
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("Error while loading steam image: " + e.ToString(), Log.LogLevel.Error);
            }
            // The fallback is a 1x1 texture of zero bytes, so Update stops calling LoadImage.
            t = new RenderTarget2D(GameContext.GetCurrent().GetGraphicsDevice(), 1, 1);
            t.SetData(new byte[4]);
            image = new Entry(t, new Rectangle(0, 0, t.Width, t.Height), new Rectangle(0, 0, t.Width, t.Height), "", true, 1f);
        }
        public override bool Update(GameTime gameTime, Controller controller)
        {
            if (image == null && !SteamFriends.a(user, false))
            {
                this.LoadImage();
            }
            // Returns false whatever happened, and base.Update is not called.
            return false;
        }
        public override Vector2 Measure(LayoutContext context)
        {
            // Width and height are both IconScale, so the element is laid out as a square.
            return new Vector2(IconScale);
        }
        public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 size, float alpha)
        {
            if (image != null)
                renderer.DrawSprite(image, size, ArrangedSize.X / image.GetHeight(), Color.White * alpha, 1f, (Flags2)10);
        }
    }
}
