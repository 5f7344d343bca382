/*
 * Single shared tracker for start-up loading. Progress is the number of finished steps plus a
 * fraction of the current one, divided by the five named steps. Advance moves to the next step and
 * resets the fraction and the status text. Draw paints a full-screen backdrop, a bar sized from
 * that progress, and the current step name and status, or "Done" once every step is past.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;

namespace Contracts
{
    public class LoadingProgress
    {
        public static LoadingProgress GetInstance()
        {
            // Created on first request with no lock around the null check.
            if (instance == null)
            {
                instance = new LoadingProgress();
            }
            return instance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetCurrentStep()
        {
            return currentStep;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCurrentStep(int step)
        {
            // Clamped to the step count of 5, which lets Draw fall through to "Done"; negative
            // values are not clamped.
            currentStep = System.Math.Min(step, steps.Length);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetStatusText()
        {
            return statusText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStatusText(string text)
        {
            statusText = text;
        }

        private string[] steps = new string[]
        {
            "Fonts",
            "Shader",
            "Models",
            "Initializing map",
            "Other stuff..."
        };

        private string statusText = "";

        private LoadingProgress()
        {
            this.stepCount = steps.Length;
        }

        public void SetStepProgress(int done, int total)
        {
            // This is float division, so a total of 0 yields infinity or NaN rather than throwing.
            this.stepProgress = (float)done / (float)total;
        }

        public void Advance()
        {
            lock (this)
            {
                // Unlike SetCurrentStep, this does not clamp, so more than five calls push
                // progress past 1.
                currentStep++;
                this.stepProgress = 0f;
                this.SetStatusText("");
            }
        }

        public float GetProgress()
        {
            lock (this)
            {
                // For example, step 2 with half its work done gives (2 + 0.5) / 5 = 0.5.
                return ((float)currentStep + stepProgress) / (float)stepCount;
            }
        }

        public void Draw(OverlayRenderer renderer)
        {
            GraphicsDevice graphicsDevice = renderer.Device;
            renderer.DrawScaledTexture(Vector2.Zero, new Vector2((float)graphicsDevice.Viewport.Width, (float)graphicsDevice.Viewport.Height), Vector2.Zero, Color.WhiteSmoke);
            renderer.DrawStringAligned("Loading...", new Vector2(960f - OverlayRenderer.MeasureText(GameContext.GetCurrent().GetScreenManager().Font(), "Loading..", 1f).X / 2f, 42f), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), 1f, Axis.Option0);
            // At progress 0.5 the green bar is 500 pixels wide. Full progress fills 1000 pixels of
            // the 1040-pixel gray frame, leaving 20 pixels on each side.
            int world_2px = (int)(this.GetProgress() * 1000f);
            renderer.DrawRectangleAt(440, 200, 1040, 80, Vector2.Zero, Color.Gray);
            renderer.DrawRectangleAt(460, 220, world_2px, 40, Vector2.Zero, Color.Green);
            // Read once, so the bounds check and both lookups use the same step.
            int step = currentStep;
            if (step < steps.Length)
            {
                renderer.DrawStringAligned(steps[step], new Vector2((float)(graphicsDevice.Viewport.Width / 2) - OverlayRenderer.MeasureText(GameContext.GetCurrent().GetScreenManager().Font(), steps[step], 0.75f).X / 2f, 300f), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), 0.75f, Axis.Option0);
                renderer.DrawStringAligned(this.GetStatusText(), new Vector2((float)(graphicsDevice.Viewport.Width / 2) - OverlayRenderer.MeasureText(GameContext.GetCurrent().GetScreenManager().Font(), this.GetStatusText(), 0.5f).X / 2f, 400f), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), 0.5f, Axis.Option0);
                return;
            }
            renderer.DrawStringAligned("Done", new Vector2(960f - OverlayRenderer.MeasureText(GameContext.GetCurrent().GetScreenManager().Font(), "Done", 0.75f).X / 2f, 300f), Vector2.Zero, GameContext.GetCurrent().GetScreenManager().Font(), 0.75f, Axis.Option0);
        }

        private static LoadingProgress instance;

        private int stepCount;

        private int currentStep;

        private float stepProgress;
    }
}
