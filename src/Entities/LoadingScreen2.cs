/*
 * Loads the asset levels listed by the screen manager while drawing a letterboxed background, a
 * loading label and an icon, then replaces every screen with the next game screen. In the default
 * synchronous path, Update loads one entry only after DrawContent has set hasRendered, so each
 * load follows a drawn frame. When loadAsync is set, Initialize instead starts a task that loads
 * every entry and sets assetsLoaded when it ends. In both paths, Update waits for assetsLoaded and
 * for the one-second minimumTimer before calling AdvanceToMainMenu.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Callbacks;
using Contracts;
using Discord;
using Effects;
using GameEngine;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Rendering;
using Statistics;
using Support;

namespace Entities
{
    public class LoadingScreen2 : RenderPass
    {
        /// <summary>
        /// One entry per level index passed to SetLevel; its length decides how many loads run.
        /// </summary>
        private Strings.Instance[] loadingSequence;
        private bool assetsLoaded;

        private string loadingText;

        /// <summary>
        /// Set by DrawContent and cleared after each synchronous load, which paces loading to one
        /// entry per drawn frame.
        /// </summary>
        private bool hasRendered;

        /// <summary>
        /// Index of the next entry for the synchronous path.
        /// </summary>
        private int nextAsset;
        private const int IconCount = 8;
        private Entry[] loadingIcons;
        private int iconIndex;

        /// <summary>
        /// Chooses between the background-task path and the one-per-frame path.
        /// </summary>
        private bool loadAsync;

        /// <summary>
        /// Minimum display time of one second, started in Initialize; iconTimer steps the icon
        /// every 0.2 s in the async path.
        /// </summary>
        private Countdown minimumTimer = new Countdown(1f, Priority.Low, null, false);
        private Countdown iconTimer = new Countdown(0.2f, Priority.Low, null, false);
        private long totalLoadMs;
        /// <summary>
        /// Per-entry load times in milliseconds, reported through GameApp.Network when loading
        /// finishes.
        /// </summary>
        private List<long> loadTimes = new List<long>();
        private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        public LoadingScreen2()
        {
            loadingSequence = GameContext.GetCurrent().GetScreenManager().Meshes();
            TransitionOnTime = 0.0f;
            // The screen appears without a fade-in and takes 1.5 seconds to fade out.
            TransitionOffTime = 1.5f;
        }

        public override void Initialize()
        {
            base.Initialize();

            GameContext context = GameContext.GetCurrent();
            IGameHost content = context.GetScreenManager();

            loadingText = Strings.GetText(Strings.Instance.Loading);
            loadingIcons = new Entry[IconCount];
            for (int index = 0; index < IconCount; ++index)
            {
                // Icons Loading_Icon_0 to Loading_Icon_7 are loaded once here and indexed by
                // iconIndex.
                loadingIcons[index] = content.LoadSettings("Loading_Icon/Loading_Icon_" + index);
            }

            minimumTimer.Start();

            if (loadAsync)
            {
                iconTimer.Start();

                // The context is captured on this thread and passed in, because the task makes it
                // current on its own thread. AssetLoadingDone runs whether the task completes or
                // throws, so a failed load still lets the screen advance.
                Task.Factory.StartNew(() => LoadAssetsAsync(context, content))
                .ContinueWith((task) => AssetLoadingDone(task));

                // The UI thread drops to lowest priority while the task raises its own to highest;
                // Update restores Normal before advancing.
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            }
        }

        private void AdvanceToMainMenu()
        {
            ScreenManager.ClearScreens();
            // With AllowReconnect set, a world is generated straight away instead of opening the
            // gameplay screen: the tower limit is reset, events are reset, and the fixed seed 1234
            // is used in BotsOnly mode.
            if (GameContext.GetCurrent().AllowReconnect)
            {
                Tower.ResetLimit(1000);
                GameContext.GetCurrent().GetGameEvents().ResetAndGet(Statistics.SortOrder.Ascending);
                SaveCode saveCode = new SaveCode(1234u, GameMode.BotsOnly, Mode.Option2);
                ScreenManager.AddScreen(new WorldGenerationScreen(false, saveCode, new List<Quad<int, int, int, Controller>>(), null, true));
                return;
            }

            ScreenManager.AddScreen(new GameplayScreen(null, false));
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Loading and advancing stop once the screen is leaving.
            if (IsExiting())
            {
                return;
            }

            minimumTimer.Update(time);

            // Example with three entries: draw, load 0, draw, load 1, draw, load 2. After the
            // third load nextAsset is 3, which equals the length, so assetsLoaded becomes true.
            if (!loadAsync && hasRendered && nextAsset < loadingSequence.Length)
            {
                stopwatch.Start();
                GameContext.GetCurrent().GetScreenManager().SetLevel(nextAsset);
                stopwatch.Stop();
                loadTimes.Add(stopwatch.ElapsedMilliseconds);
                totalLoadMs += stopwatch.ElapsedMilliseconds;
                stopwatch.Reset();
                ++nextAsset;
                // In the synchronous path, the icon shown tracks how many entries have loaded.
                iconIndex = nextAsset;
                hasRendered = false;
                if (nextAsset == loadingSequence.Length)
                    assetsLoaded = true;
            }

            // Both conditions are needed: a fast load still waits out the one-second minimum, and
            // an expired timer does nothing until loading has finished.
            if (assetsLoaded && minimumTimer.IsExpired)
            {
                Log.Write("Assets loaded in " + totalLoadMs + "ms", Log.LogLevel.Info);

                GameApp.Network?.ReportLoadingTimes(loadTimes);
                Thread.CurrentThread.Priority = ThreadPriority.Normal;

                AdvanceToMainMenu();
            }
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            hasRendered = true;
            OverlayRenderer batcher = renderer.Batcher;
            renderer.Device.Clear(Color.Black);
            batcher.GetSpriteBatch().Begin();
            Entry background;
            if (GameApp.FullscreenResolution.Y <= 1080)
                background = GameContext.GetCurrent().GetScreenManager().LoadSettings("");
            else
                background = GameContext.GetCurrent().GetScreenManager().LoadSettings("");
            float x = renderer.ViewportWidth;
            float y = renderer.ViewportHeight;
            // Fits the background inside the viewport and keeps its aspect ratio. If the viewport
            // is wider than the image, the height fills and x1 centres the image horizontally;
            // otherwise the width fills and y1 centres it vertically. Example: a 2560x1080
            // viewport and a 1920x1080 image give 2.37 > 1.78, so the width becomes 1920 and x1 =
            // 320.
            float num1 = (float)background.GetWidth() / (float)background.GetHeight();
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
            background.Draw(batcher.GetSpriteBatch(), new Rectangle((int)x1, (int)y1, (int)x, (int)y), new Rectangle?(), Color.White * FadeAlpha, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.0f);

            if (!assetsLoaded)
            {
                // Text scale grows with the drawn image width; at x = 1920 it is 0.35.
                float num2 = 0.00018229167f * x;
                SpriteFont sourceSpriteFont = GameContext.GetCurrent().GetScreenManager().Font();
                Vector2 vector2_2 = sourceSpriteFont.MeasureString(loadingText) * num2;
                // The label starts 17% of the image width in from its right edge and 10% of its
                // height down from its top.
                float x2 = x1 + x - x * 0.17f;
                float y2 = y1 + y * 0.1f;

                batcher.GetSpriteBatch().DrawString(sourceSpriteFont, loadingText, new Vector2(x2, y2), Color.White, 0.0f, Vector2.Zero, num2, SpriteEffects.None, 0.0f);

                // Only the async path animates the icon here, advancing it every 0.2 s and
                // wrapping after the eighth icon; the synchronous path shows the progress index
                // set in Update.
                if (loadAsync)
                {
                    iconTimer.Update(time);
                    if (iconTimer.IsExpired)
                    {
                        ++iconIndex;
                        iconTimer.Start();
                        if (iconIndex >= IconCount)
                        {
                            iconIndex = 0;
                        }
                    }
                }
                Entry icon = loadingIcons[iconIndex];
                // The icon sits 10 px after the label and is sized from the image width (64x84 at
                // x = 1920). Its origin is at half the icon height, so it is centred vertically on
                // y2.
                loadingIcons[iconIndex].Draw(batcher.GetSpriteBatch(), new Rectangle((int)(x2 + vector2_2.X + 10f), (int)y2, (int)(x * 0.033333335f), (int)(x * 0.04375)), new Rectangle?(new Rectangle(0, 0, icon.GetWidth(), icon.GetHeight())), Color.White * FadeAlpha, 0.0f, new Vector2(0.0f, icon.GetHeight() / 2f), Vector2.One, SpriteEffects.None, 0.0f);
            }
            batcher.GetSpriteBatch().End();
        }

        private void LoadAssetsAsync(GameContext context, IGameHost content)
        {
            // Makes the captured context current on the worker thread, so GameContext.GetCurrent
            // called on this thread returns the same context.
            GameContext.SetCurrent(context);

            var currentThread = Thread.CurrentThread;

            try
            {
                // Priority is raised for the loop and restored to Normal in finally even if
                // SetLevel throws; in that case the log line and the network report below are
                // skipped.
                currentThread.Priority = ThreadPriority.Highest;

                for (int index = 0; index < loadingSequence.Length; ++index)
                {
                    stopwatch.Start();
                    content.SetLevel(index);
                    stopwatch.Stop();
                    loadTimes.Add(stopwatch.ElapsedMilliseconds);
                    totalLoadMs += stopwatch.ElapsedMilliseconds;
                    stopwatch.Reset();
                }

                Log.Write("Assets loaded in " + totalLoadMs + "ms", Log.LogLevel.Info);
            }
            finally
            {
                currentThread.Priority = ThreadPriority.Normal;
            }

            GameApp.Network?.ReportLoadingTimes(loadTimes);
        }

        /// <summary>
        /// Runs on the continuation's thread; assetsLoaded is read by Update and DrawContent on the
        /// UI thread.
        /// </summary>
        private void AssetLoadingDone(Task task) => assetsLoaded = true;
    }
}
