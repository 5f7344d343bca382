/*
 * Shows an image scaled to fit the viewport on a white background. After the screen has been
 * Active for 1.5 seconds, or as soon as any of four menu buttons or any mouse button is pressed,
 * it exits and adds a GameplayScreen. The timer starts only once the base class reports the Active
 * state, so the 1.5 second fade-in does not count toward it.
 */
using Callbacks;
using Contracts;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Protocols;
using Statistics;
using Support;

namespace Entities
{
    public class SplashScreen : RenderPass
    {
        private Countdown timer = new Countdown(1.5f, Priority.Low, null, false);

        public SplashScreen()
        {
            TransitionOnTime = 1.5f;
            TransitionOffTime = 1.5f;
        }

        private void CheckAutoStart()
        {
            // ExitScreen lets this screen transition out while the new GameplayScreen is added to
            // the manager.
            ExitScreen();
            ScreenManager.AddScreen(new GameplayScreen(null, false));
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Once exiting, the checks below are skipped, so later frames do not call
            // CheckAutoStart again.
            if (IsExiting())
            {
                return;
            }

            if (GetState() == IScreen.ActionState.Active && !timer.IsRunning)
            {
                timer.Start();
            }

            timer.Update(gameTime);

            MouseState mouseState = Mouse.GetState();
            // Mouse buttons are read from the current mouse state, so a button still held from an
            // earlier screen also counts as a press.
            if (timer.IsExpired || Input.IsPressed(ControllerState.Button.MenuAccept, false, false, null) || Input.IsPressed(ControllerState.Button.MenuBack, false, false, null) || Input.IsPressed(ControllerState.Button.MenuDown, false, false, null) || Input.IsPressed(ControllerState.Button.MenuUp, false, false, null) || mouseState.LeftButton == ButtonState.Pressed || mouseState.RightButton == ButtonState.Pressed || mouseState.MiddleButton == ButtonState.Pressed)
            {
                CheckAutoStart();
            }
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            OverlayRenderer batcher = renderer.Batcher;

            renderer.Device.Clear(Color.White);

            batcher.GetSpriteBatch().Begin();

            Entry sourceTexture = GameContext.GetCurrent().GetScreenManager().LoadSettings("");

            float x = renderer.ViewportWidth;
            float y = renderer.ViewportHeight;
            // Uses the same fit-and-centre logic as the loading screen: the image keeps its aspect
            // ratio, and the spare space is split evenly on the longer axis.
            float num1 = (float)sourceTexture.GetWidth() / (float)sourceTexture.GetHeight();
            float x1 = 0.0f;
            float y1 = 0.0f;
            if (x / y > num1)
            {
                x = y * num1;
                x1 = (renderer.ViewportWidth - x) / 2f;
            }
            else
            {
                y = x / num1;
                y1 = (renderer.ViewportHeight - y) / 2f;
            }
            sourceTexture.Draw(batcher.GetSpriteBatch(), new Rectangle((int)x1, (int)y1, (int)x, (int)y), new Rectangle?(new Rectangle(0, 0, sourceTexture.GetWidth(), sourceTexture.GetHeight())), Color.White * FadeAlpha, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.0f);
            batcher.GetSpriteBatch().End();
        }
    }
}
