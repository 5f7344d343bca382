/*
 * Builds a game session in stages across several frames while drawing a shared loading screen,
 * then hands the session to a play screen. Update calls RunStage about every ten active frames
 * until nextScreen is set, then exits and adds that screen. A non-empty save short-circuits
 * generation: the save is loaded and all screens are replaced at once. Static fields remember the
 * last seed, items and intro flag so the second constructor can rebuild the previous world. Other
 * static fields hold the loading art, icon index and icon timer, which every instance and the
 * static DrawLoadingScreen share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using GameEngine;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Entities
{
    public class WorldGenerationScreen : RenderPass
    {
        /// <summary>
        /// Set by the last stage of RunStage; once it exists, Update switches from building to
        /// handing over.
        /// </summary>
        private IScreen nextScreen;
        private IEnumerable<Quad<int, int, int, Controller>> items;
        private SaveCode saveCode;
        /// <summary>
        /// Frames to wait between stages, counted only while the screen is Active.
        /// </summary>
        private int delayFrames = 10;
        /// <summary>
        /// Written by the first constructor so the second can regenerate with the same items, seed
        /// and intro flag.
        /// </summary>
        private static IEnumerable<Quad<int, int, int, Controller>> lastItems;
        private static SaveCode lastSaveCode;
        private static bool lastSkipIntroCheck;
        /// <summary>
        /// Save name, bytes and length from ReadSaveData, or null when no data was given or the
        /// stream was empty.
        /// </summary>
        private Tuple<string, byte[], int> savedGame;
        private bool skipIntroCheck;
        private static Entry[] loadingIcons;
        private static Entry loadingBackground;
        private static int iconIndex = 2;
        private static Protocols.Countdown iconTimer = new Protocols.Countdown(1f, Priority.Low, null, false);
        private Scripting.GameSession session;
        /// <summary>
        /// 0 builds the session and scene, 1 waits for CanStartMode, 2 places blocks and picks the
        /// next screen.
        /// </summary>
        private int stage;

        /// <summary>
        /// Turns a name-and-stream pair into name, bytes and byte count. A null pair, or a seekable
        /// stream of length zero, gives null. A MemoryStream is read in place and left open; any
        /// other stream is copied and then closed.
        /// </summary>
        public static Tuple<string, byte[], int> ReadSaveData(Tuple<string, Stream> t)
        {
            if (t == null)
            {
                return null;
            }

            if (t.Item2.CanSeek && t.Item2.Length == 0L)
            {
                return null;
            }

            MemoryStream memoryStream = t.Item2 as MemoryStream;
            if (memoryStream == null)
            {
                memoryStream = new MemoryStream();
                t.Item2.CopyTo(memoryStream);
                t.Item2.Close();
            }

            // ToArray copies the whole buffer regardless of Position, so a MemoryStream read
            // partway still yields all its bytes.
            return Tuple.Create(t.Item1, memoryStream.ToArray(), (int)memoryStream.Length);
        }

        /// <summary>
        /// The statics are recorded before the autotest override, so a later restart reuses the
        /// caller's seed rather than the autotest one.
        /// </summary>
        public WorldGenerationScreen(bool isAutotest, SaveCode savedGameSeed, IEnumerable<Quad<int, int, int, Controller>> items, Tuple<string, Stream> savedGameData, bool skipIntroLevelObjectCheck)
        {
            this.skipIntroCheck = skipIntroLevelObjectCheck;
            this.savedGame = WorldGenerationScreen.ReadSaveData(savedGameData);
            TransitionOnTime = 0.0f;
            TransitionOffTime = 0.0f;
            WorldGenerationScreen.lastSaveCode = savedGameSeed;
            WorldGenerationScreen.lastSkipIntroCheck = skipIntroLevelObjectCheck;
            WorldGenerationScreen.lastItems = items;

            if (isAutotest)
            {
                // Autotest always uses seed 1 in Tutorial mode.
                savedGameSeed = new SaveCode(1u, GameMode.Tutorial, Contracts.Mode.Option0);
            }

            this.items = items;
            saveCode = savedGameSeed;

            Console.WriteLine("GameSeed=" + (saveCode == null ? "[null]" : saveCode.ToString()));
        }

        /// <summary>
        /// Restart constructor: takes the default tutorial seed or the last recorded one,
        /// optionally rerolls only the seed while keeping mode and variant, and always reuses the
        /// last items. With loadDefaultGame set, skipIntroCheck keeps its default of false.
        /// </summary>
        public WorldGenerationScreen(bool loadDefaultGame, bool randomSeed, Tuple<string, Stream> savedGameData)
        {
            savedGame = WorldGenerationScreen.ReadSaveData(savedGameData);

            if (loadDefaultGame)
            {
                saveCode = new SaveCode(1u, GameMode.Tutorial, Contracts.Mode.Option0);
            }
            else
            {
                saveCode = WorldGenerationScreen.lastSaveCode;
                skipIntroCheck = WorldGenerationScreen.lastSkipIntroCheck;
            }

            if (randomSeed)
            {
                uint seed = RandomHelpers.NextUInt32(new Random());
                saveCode = new SaveCode(seed, saveCode.GetGameMode(), saveCode.GetVariant());
            }
            else
            {
                // The same SaveCode object is reused, so its caches are reset before the world is
                // built again.
                saveCode.ResetCaches();
            }

            items = WorldGenerationScreen.lastItems;

            Console.WriteLine("GameSeed=" + (saveCode == null ? "[null]" : saveCode.ToString()));
        }

        public override void Initialize()
        {
            base.Initialize();
            LoadLoadingAssets();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // A GameMode.None seed skips generation entirely: it marks the tutorial as played,
            // saves the settings, and opens the gameplay screen over a NetworkScreen.
            if (!IsExiting() && saveCode.GetGameMode() == GameMode.None)
            {
                GameContext.GetCurrent().GetSettings().SetBool("tutorialPlayed", true);
                GameContext.GetCurrent().GetSettings().Save();

                ScreenManager.ClearScreens();

                ScreenManager.AddScreen(new GameplayScreen(new NetworkScreen(), true));

                return;
            }

            if (GetState() == IScreen.ActionState.Active)
            {
                // Trace: delayFrames starts at 10, so the first RunStage runs on the eleventh
                // active frame. After each stage it is reset to 10 and decremented to 9 in the
                // same frame, leaving ten frames between stages. Once nextScreen exists, the
                // handover happens the next time the count reaches zero.
                if (delayFrames <= 0)
                {
                    if (nextScreen == null)
                    {
                        RunStage();

                        delayFrames = 10;
                    }
                    else
                    {
                        ExitScreen();

                        ScreenManager.AddScreen(nextScreen);
                    }
                }
                delayFrames--;
            }
        }

        private void LoadFromSavedGame()
        {
            // The session already contains a SaveManager, because RunStage built it just before
            // calling here.
            SaveManager saveManager = session.GetSystem<SaveManager>();

            try
            {
                // Screens are cleared before loading, so on failure the catch block rebuilds the
                // stack itself.
                ScreenManager.ClearScreens();

                // Load savegame data
                saveManager.SetSaveBuffer(savedGame.Item2);
                LoadOptions loadOptions = saveManager.LoadFromBuffer(savedGame.Item2, savedGame.Item3);

                GameplayScreen2 gameplayScreen = new GameplayScreen2(session, false);
                ScreenManager.AddScreen(gameplayScreen);
                // uploadEnabled is set from the menu controller's flag only when the save has a
                // name and its loaded version is at least 3.
                if (!string.IsNullOrEmpty(savedGame.Item1) && loadOptions.LoadedVersion >= 3)
                {
                    gameplayScreen.uploadEnabled = GameContext.GetCurrent().GetMenuController().HasFlag(savedGame.Item1);
                }

                // CommitSave runs last, after the gameplay screen has been added, with the options
                // returned by the load.
                saveManager.CommitSave(loadOptions, savedGame.Item1);
            }
            catch (Exception)
            {
                // Any exception writes the raw bytes to brokenSavegame.sav, shows an error dialog,
                // and falls back to a gameplay screen over the lobby.
                SaveManager.WriteSaveFile(savedGame.Item2, savedGame.Item3, "brokenSavegame.sav");

                MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.saveGameReadingError), delegate ()
                {
                }, false);

                ScreenManager.ClearScreens();
                ScreenManager.AddScreen(new GameplayScreen(new LobbyScreen(), false));
            }
        }

        private bool RunStage()
        {
            // Every RunStage call stops all sounds first.
            GameContext.GetCurrent().GetUserSession().StopAllSounds();

            if (stage == 0)
            {
                GameContext.GetCurrent().GetViewManager().ResetSettings();
                Context.ResetIdCounters();

                ScreenManager.PendingFrames = 2;

                // Systems are added in this order and built into one batch; later steps fetch
                // SceneRenderer, EntityUpdater and SaveManager from it by type.
                session = new BatchBuilder().Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new ConnectionResolver()).Add(new PhysicsSystem()).Add(new SceneRenderer()).Add(new EmptyGameSystem()).Add(new ReplayRecorder(new EntityCreator())).Add(new SaveManager()).ToBatch();

                // A null save, null bytes or zero length means fresh generation. Otherwise the
                // save path takes over and the method returns true without advancing stage.
                if (savedGame == null || savedGame.Item2 == null || savedGame.Item3 == 0)
                {
                    GameApp.CreateScene(session, saveCode.GetGameMode(), items, saveCode, skipIntroCheck);
                    // Advancing here lets the stage 1 check below run in the same call.
                    stage++;
                }
                else
                {
                    LoadFromSavedGame();
                    return true;
                }
            }

            // Stage 1 repeats on each call until CanStartMode returns true. Because stage 2 is
            // checked right after, a success runs stage 2 in the same call.
            if (stage == 1 && GameApp.CanStartMode(session, saveCode.GetGameMode(), items, saveCode, skipIntroCheck))
            {
                stage++;
            }

            if (stage == 2)
            {
                GameApp.PlaceStartingBlocks(session, saveCode.GetGameMode(), items, saveCode, skipIntroCheck);

                if (saveCode.GetGameMode() == GameMode.Tutorial)
                {
                    // Tutorial worlds go to PlayScreen; every other mode goes to GameplayScreen2
                    // with true.
                    nextScreen = new PlayScreen(session);
                }
                else
                {
                    nextScreen = new GameplayScreen2(session, true);
                }

                GameTime gameTime = new GameTime();
                // Calls Present three times on the entity manager and on three systems, passing a
                // default GameTime for both arguments.
                for (int i = 0; i < 3; i++)
                {
                    session.GetEntityManager().Present(gameTime, gameTime);
                    session.GetSystem<SceneRenderer>().Present(gameTime, gameTime);
                    session.GetSystem<EntityUpdater>().Present(gameTime, gameTime);
                    session.GetSystem<SaveManager>().Present(gameTime, gameTime);
                }

                return true;
            }
            // False while still waiting in stage 1; Update does not use the return value.
            return false;
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            DrawLoadingScreen(target, renderer, time);
        }

        /// <summary>
        /// Loads the icons and background once per process, the first time loadingIcons is null,
        /// and starts the shared icon timer then; every call resets iconIndex to 0.
        /// </summary>
        public static void LoadLoadingAssets()
        {
            if (WorldGenerationScreen.loadingIcons == null)
            {
                int length = 8;
                WorldGenerationScreen.loadingIcons = new Entry[length];
                for (int index = 0; index < length; ++index)
                    WorldGenerationScreen.loadingIcons[index] = GameContext.GetCurrent().GetScreenManager().LoadSettings("Loading_Icon/Loading_Icon_" + index);
                WorldGenerationScreen.iconTimer.Start();
                WorldGenerationScreen.loadingBackground = GameContext.GetCurrent().GetScreenManager().LoadSettings("Loading_Screen/Loading_Screen");
            }
            WorldGenerationScreen.iconIndex = 0;
        }

        public static void ResetLoadingState() {}

        public static void DrawLoadingScreen(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            // Does nothing until LoadLoadingAssets has run.
            if (WorldGenerationScreen.loadingBackground == null)
                return;
            OverlayRenderer batcher = renderer.Batcher;
            batcher.ClearScreen(GameContext.GetCurrent().GetScreenManager().Tint());
            batcher.GetSpriteBatch().Begin();
            float x = renderer.ViewportWidth;
            float y = renderer.ViewportHeight;
            // Crops rather than letterboxes: the source rectangle is trimmed to the viewport's
            // aspect ratio and stretched over the whole viewport. Example: a 2560x1080 viewport
            // (ratio 2.37) and a 1920x1080 image give a source height of about 810, centred with
            // about 135 px trimmed at top and bottom.
            float num2 = x / y;
            float num3 = (float)loadingBackground.GetWidth();
            float num4 = (float)loadingBackground.GetHeight();
            // Equals 16/9; a viewport of exactly that ratio uses the full image.
            float num5 = 1.7777778f;
            if (num2 > num5)
                num4 = loadingBackground.GetWidth() / num2;
            else if (num2 < num5)
                num3 = loadingBackground.GetHeight() * num2;
            loadingBackground.Draw(batcher.GetSpriteBatch(), new Rectangle(0, 0, (int)x, (int)y), new Rectangle?(new Rectangle((int)((loadingBackground.GetWidth() - num3) / 2f), (int)((loadingBackground.GetHeight() - num4) / 2f), (int)num3, (int)num4)), Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.0f);
            float num6 = 0.00018229167f * x;
            SpriteFont sourceSpriteFont = GameContext.GetCurrent().GetScreenManager().Font();
            string str = Strings.GetText(Strings.Instance.GeneratingMap);
            Vector2 vector2 = sourceSpriteFont.MeasureString(str) * num6;
            // The label is right-aligned, so it ends 12% of the viewport width from the right
            // edge, and it sits 10% down from the top.
            float x1 = x - x * 0.12f - vector2.X;
            float y1 = y * 0.1f;
            batcher.GetSpriteBatch().DrawString(sourceSpriteFont, str, new Vector2(x1, y1), Color.White, 0.0f, Vector2.Zero, num6, SpriteEffects.None, 0.0f);
            Entry icon = WorldGenerationScreen.loadingIcons[WorldGenerationScreen.iconIndex];
            WorldGenerationScreen.loadingIcons[WorldGenerationScreen.iconIndex].Draw(batcher.GetSpriteBatch(), new Rectangle((int)(x1 + vector2.X + 10f), (int)y1, (int)(x * 0.033333335f), (int)(x * 0.04375)), new Rectangle?(new Rectangle(0, 0, icon.GetWidth(), icon.GetHeight())), Color.White, 0.0f, new Vector2(0.0f, icon.GetHeight() / 2f), Vector2.One, SpriteEffects.None, 0.0f);
            batcher.GetSpriteBatch().End();
            // The shared icon advances on draw calls, once per second of drawn time, wrapping at
            // the array length; all instances step the same index.
            WorldGenerationScreen.iconTimer.Update(time);
            if (!WorldGenerationScreen.iconTimer.IsExpired)
                return;
            ++WorldGenerationScreen.iconIndex;
            if (WorldGenerationScreen.iconIndex >= WorldGenerationScreen.loadingIcons.Length)
                WorldGenerationScreen.iconIndex = 0;
            WorldGenerationScreen.iconTimer.Start();
        }
    }
}
