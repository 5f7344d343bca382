/*
 * Runs the tutorial play screen. The constructor takes the track map, tutorial level and scene
 * renderer from the given session. Initialize stops sounds, resets the blueprint renderer, creates
 * a TutorialController, adds it and a help-prompt widget to the session, and halves the music
 * multiplier for three or four units. Update handles input and steps the session until the
 * tutorial reaches Stopped. It then runs a two-second exit countdown whose fade is drawn in Draw,
 * and on expiry it moves to world generation. In debug mode, LateUpdate also runs a 45-second idle
 * countdown that returns to the main menu with a video screen.
 */
using Callbacks;
using Components;
using Effects;
using Entities;
using Interop2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Presentation;
using Protocols;
using Screens;
using Statistics;
using Support;

namespace Profiles
{
    public class PlayScreen : IScreen
    {
        public PlayScreen(Scripting.GameSession session)
        {
            // Zero transition times make the screen appear and leave at once.
            TransitionOffTime = 0f;
            TransitionOnTime = 0f;
            this.session = session;
            trackMap = session.FindEntity<TrackMap>();
            // The cast throws InvalidCastException if the session's LevelBase is not a
            // TutorialLevel.
            tutorialLevel = (TutorialLevel)session.FindEntity<LevelBase>();
            sceneRenderer = session.GetSystem<SceneRenderer>();
        }

        public override void Initialize()
        {
            GameContext.GetCurrent().GetUserSession().StopAllSounds();
            blueprintRenderer.ResetObjects();
            blueprintRenderer.DistortionEnabled = false;
            blueprintRenderer.BlurScale = 0f;
            blueprintRenderer.DistortionAmount = 2f;
            // The controller receives the unit count from the track map, the same count the music
            // switch below reads.
            tutorial = new TutorialController(trackMap, this.tutorialLevel, this.ScreenManager, trackMap.GetUnits().Count);
            session.Add((Scripting.Context)tutorial);
            // The object renderer is updated once with an empty GameTime so the track map's
            // objects are in place before the first frame.
            blueprintRenderer.ObjectRenderer.Update(trackMap, new GameTime(), false);
            int playerCount = trackMap.GetUnits().Count;
            // One or two units leave the multiplier alone; three or four set it to 0.5; other
            // counts change nothing. The exit paths here and in the pause menu put it back to 1.
            switch (playerCount)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    {
                        GameContext.GetCurrent().GetUserSession().SetMusicMultiplier(0.5f);
                        break;
                    }
                case 4:
                    {
                        GameContext.GetCurrent().GetUserSession().SetMusicMultiplier(0.5f);
                        break;
                    }
            }
            // The help prompt is anchored to the bottom-right corner and shows the Help button's
            // text for the current controller groups.
            this.helpWidget = new SpriteWidget((StackPanel)NodeBuilder.CreateStyled(new Vector4?(new Vector4(0.01f)), new Vector4?(new Vector4(0.01f)), new Color?(MenuFactory2.OverlayColor), null, null, null, new GameEngine.Align?(GameEngine.Align.Right | GameEngine.Align.Down), new GameEngine.AxisMatch?(GameEngine.AxisMatch.None), null, null).WithStyle(new RichText(Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.BtnHelp), new ControllerState.Button[1]
            {
                ControllerState.Button.Help
            }), false), null, null, null, null, null, null, null, null, null, null), false);
            session.Add((Scripting.Context)this.helpWidget);
        }

        public override void Unload()
        {
            // ownsTrackMap starts true and nothing here changes it, so Unload always destroys the
            // track map before clearing the reference.
            if (ownsTrackMap)
            {
                trackMap.Destroy();
            }
            trackMap = null;
        }

        public override void Update(GameTime gameTime)
        {
            // While the countdown runs but has not expired, neither branch below is taken, so
            // input and the session are frozen during the fade.
            this.exitCountdown.Update(gameTime);
            if (this.exitCountdown.IsExpired)
            {
                // On expiry all screens are cleared and world generation starts with both flags
                // false, and the music multiplier goes back to 1.
                this.ScreenManager.ClearScreens();
                this.ScreenManager.AddScreen((IScreen)new WorldGenerationScreen(false, false, null));
                GameContext.GetCurrent().GetUserSession().SetMusicMultiplier(1f);
            }
            else if (!exitCountdown.IsRunning)
            {
                if (!started)
                {
                    started = true;
                }
                base.Update(gameTime);
                HandleInput();
                this.UpdateSession(gameTime);
            }
        }

        private void HandleInput()
        {
            // Help shows the current step's message again. Menu opens the pause menu for the
            // controller that pressed it.
            if (this.Input.IsPressed(ControllerState.Button.Help, true, false, null))
            {
                this.tutorial.ShowStepMessage();
            }
            if (this.Input.IsPressed(ControllerState.Button.Menu, true, false, null))
            {
                MenuFactory.OpenPauseMenu(this.Input.FindPressed(ControllerState.Button.Menu, true));
            }
        }

        public override void LateUpdate(GameTime gameTime)
        {
            base.LateUpdate(gameTime);
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                // The idle countdown only runs in debug mode and starts on the first LateUpdate
                // there.
                if (!idleCountdown.IsRunning)
                {
                    idleCountdown.Start();
                }
                // Any of the listed presses or triggers restarts the countdown from zero with Stop
                // then Start; only a frame with none of them advances it.
                if (!this.Input.IsPressed(ControllerState.Button.ReplayResume, false, false, null) && !this.Input.IsPressed(ControllerState.Button.ReplayHalt, false, false, null) && !this.Input.IsPressed(ControllerState.Button.Dash, false, false, null) && !this.Input.IsPressed(ControllerState.Button.Help, false, false, null) && !this.Input.IsTriggered(ControllerState.Button.ReplayFaster, false, null) && !this.Input.IsTriggered(ControllerState.Button.ReplaySlower, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameDown, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameRight, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameLeft, false, null) && !this.Input.IsTriggered(ControllerState.Button.GameUp, false, null))
                {
                    idleCountdown.Update(gameTime);
                }
                else
                {
                    idleCountdown.Stop();
                    idleCountdown.Start();
                }
                if (this.idleCountdown.IsExpired)
                {
                    // After 45 seconds without such input: the tutorial is destroyed, the main
                    // menu gameplay screen is added, and the VideoScreen is added after it.
                    Protocols.GameSession.e();
                    this.ScreenManager.ClearScreens();
                    this.tutorial.Destroy(true);
                    this.ScreenManager.AddScreen((IScreen)new GameplayScreen(new MainMenuScreen(), false));
                    this.ScreenManager.AddScreen((IScreen)new VideoScreen());
                }
            }
        }

        private void UpdateSession(GameTime gameTime)
        {
            this.session.Update(gameTime);
            // Start is reached once: after it the countdown is running, so Update no longer calls
            // this method.
            if (this.tutorial.CurrentStep == TutorialController.TutorialStep.Stopped)
            {
                this.exitCountdown.Start();
            }
        }

        public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
        {
            // The scene renderer is switched off while this screen is inactive or the exit fade is
            // running.
            this.sceneRenderer.Enabled = this.IsActive() && !this.exitCountdown.IsRunning;
            this.session.Draw(target, renderer, gameTime);
            if (this.exitCountdown.IsRunning && !this.exitCountdown.IsExpired)
            {
                // The fill strength follows the elapsed fraction; for example, one second into the
                // two-second countdown it is 0.5 of ColorAt(4).
                renderer.Batcher.FillScreen(this.exitCountdown.GetElapsedFraction(), GameContext.GetCurrent().GetScreenManager().ColorAt(4));
            }
            _ = renderer.Batcher;
        }

        private bool ownsTrackMap = true;

        private TrackMap trackMap;

        private TutorialController tutorial;

        /// <summary>
        /// Two-second fade before leaving the finished tutorial.
        /// </summary>
        private Protocols.Countdown exitCountdown = new Protocols.Countdown(2f, Priority.Low, null, false);

        private TutorialLevel tutorialLevel;

        private BlueprintRenderer blueprintRenderer = GameContext.GetCurrent().GetViewManager();

        private bool started;

        private Scripting.GameSession session;

        private SceneRenderer sceneRenderer;

        private SpriteWidget helpWidget;

        /// <summary>
        /// Forty-five seconds of debug-mode idle time before returning to the main menu.
        /// </summary>
        private Protocols.Countdown idleCountdown = new Protocols.Countdown(45f, Priority.Low, null, false);
    }
}
