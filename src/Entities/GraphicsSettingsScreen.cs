/*
 * Offers an SSAO toggle and four quality presets. Each preset sets the view manager's render
 * quality, passing false as the second argument, and then removes this screen at once. The toggle
 * flips SsaoEnabled in place and leaves the menu open.
 */
using System;
using Contracts;
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Support;

namespace Entities
{
    internal class GraphicsSettingsScreen : RenderPass
    {
        private Menu menu;

        public GraphicsSettingsScreen()
        {
            menu = new Menu("Graphics Settings", new Action(CallOnClick), null);

            menu.AddMenuItem(new MenuEntry("Toggle SSAO", delegate ()
            {
                // Reads and writes the same property, so pressing twice restores the original
                // value.
                GameContext.GetCurrent().GetViewManager().SsaoEnabled = !GameContext.GetCurrent().GetViewManager().SsaoEnabled;
            }));

            // Each label maps one step above the enum value it passes: Very high to High, High to
            // Medium, Medium to Low, Low to Minimal.
            menu.AddMenuItem(new MenuEntry("Very high", GfxV));

            menu.AddMenuItem(new MenuEntry("High", GfxH));

            menu.AddMenuItem(new MenuEntry("Medium", GfxM));

            menu.AddMenuItem(new MenuEntry("Low", GfxL));
        }

        private void CallOnClick()
        {
            // Removes this screen directly from ScreenManager instead of calling ExitScreen, which
            // the debug menu uses.
            ScreenManager.RemoveScreen(this);
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            menu.Update(time);
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            OverlayRenderer batcher = renderer.Batcher;
            batcher.BeginWorldSpace(MenuOffset, FadeAlpha);
            menu.Draw(batcher, time, FadeAlpha);
            batcher.EndWorldSpace();
        }

        private void GfxV()
        {
            GameContext.GetCurrent().GetViewManager().SetMode(BlueprintRenderer.RenderQuality.High, false);
            CallOnClick();
        }

        private void GfxH()
        {
            GameContext.GetCurrent().GetViewManager().SetMode(BlueprintRenderer.RenderQuality.Medium, false);
            CallOnClick();
        }

        private void GfxM()
        {
            GameContext.GetCurrent().GetViewManager().SetMode(BlueprintRenderer.RenderQuality.Low, false);
            CallOnClick();
        }

        private void GfxL()
        {
            GameContext.GetCurrent().GetViewManager().SetMode(BlueprintRenderer.RenderQuality.Minimal, false);
            CallOnClick();
        }
    }
}
