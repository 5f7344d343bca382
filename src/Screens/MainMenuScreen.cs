/*
 * Builds and runs the main menu each time it is entered. BuildItems first shows one-time dialogs
 * guarded by settings flags, clears the previous build, then lays out a centered column of play,
 * progress and settings buttons. It also adds a bottom-left info button with a companion WorkerNpc
 * and a second column at x 8.5 with highscore, replay, achievements and either a full-version or a
 * Discord button. Apply watches the button fields kept from the latest build to show a replay-mode
 * hint. NavigateTo and the start handler lead to the other screens.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Contracts;
using Discord;
using Effects;
using Entities;
using GameEngine;
using Gameplay;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using GameSession = Protocols.GameSession;

namespace Screens
{
    public class MainMenuScreen : GameModeBase
    {
        /// <summary>
        /// Static, so it outlives screen instances. The first-run info is shown at most once per
        /// process even though BuildItems runs on every entry.
        /// </summary>
        static bool reported;

        /// <summary>
        /// The companion entity placed beside the bottom-left info button. It is replaced on each
        /// build.
        /// </summary>
        private WorkerNpc page_markAchievement2;
        private BackActionButton page_highscore;
        private BackActionButton page_highscore_achievement;
        private BackActionButton page_markAchievement;
        /// <summary>
        /// Set while a hint is showing, so the hint text is set once per selection rather than
        /// every frame.
        /// </summary>
        private bool stupidControllerUserWarned;

        public MainMenuScreen() : base(Switch.Off)
        {
        }

        public override void NavigateTo(UpdateContext context, GameModeBase next)
        {
            // Puts the companion entity to sleep before the base transition runs, so it stops
            // reacting while the screen leaves.
            page_markAchievement2?.SetAwake(false);

            base.NavigateTo(context, next);
        }

        /// <summary>
        /// Checks three cases in order. A selected highscore button in replay mode shows one hint.
        /// Otherwise a selected achievements button in replay mode shows another, but only when
        /// that text has a translation. Otherwise any hint still shown is cleared through
        /// ResetHint.
        /// </summary>
        public override void Apply(UpdateContext context)
        {
            base.Apply(context);
            if (page_highscore != null && !page_highscore.GetTextBox().IsUnselected(context.Input.GetUnits()) && GameContext.EnableReplays)
            {
                if (!stupidControllerUserWarned)
                {
                    hintLabel.SetText(Strings.GetText(Strings.Instance.HighscoresFullVersionOnly));
                    hintLabel.SetVisible(true);
                    stupidControllerUserWarned = true;
                }
            }
            else if (page_highscore_achievement != null && !page_highscore_achievement.GetTextBox().IsUnselected(context.Input.GetUnits()) && GameContext.EnableReplays && Strings.HasTranslation(Strings.Instance.AchievementsOnlyInFullVersion))
            {
                if (!stupidControllerUserWarned)
                {
                    hintLabel.SetText(Strings.GetText(Strings.Instance.AchievementsOnlyInFullVersion));
                    hintLabel.SetVisible(true);
                    stupidControllerUserWarned = true;
                }
            }
            else if (stupidControllerUserWarned)
            {
                stupidControllerUserWarned = false;
                ResetHint(context.Input);
            }
        }

        public override void BuildItems()
        {
            // The privacy menu opens once. The flag is saved right after opening so later builds
            // skip it, and first runs and replay mode never show it.
            if (!GameContext.EnableReplays && !GameApp.IsFirstRun && !GameContext.GetCurrent().GetSettings().GetBool("OptinUploadQuestionV3", false))
            {
                MenuFactory.OpenPrivacyMenu(true);
                GameContext.GetCurrent().GetSettings().SetBool("OptinUploadQuestionV3", true);
            }

            // The news dialog likewise shows once, and only when telemetry is allowed.
            if (GameContext.AllowTelemetry && !GameContext.GetCurrent().GetSettings().GetBool("underwaterNews", false))
            {
                MenuFactory.OpenNewsDialog(Strings.Instance.UnderwaterUpdateTitle2, Strings.Instance.UnderwaterUpdateText, null, true);
                GameContext.GetCurrent().GetSettings().SetBool("underwaterNews", true);
            }

            if (!reported && GameApp.IsFirstRun)
            {
                OptInPanel.ShowChineseHealthInfo();

                reported = true;
            }

            SetModName("MainMenu");

            // The screen is cleared before pages are rebuilt, because BuildItems runs again every
            // time the menu is entered.
            ResetState();
            Reset();

            // The center column is anchored at the origin.
            MenuBuilder container = new MenuBuilder();
            container.Attach(new Vector3(0, 0, 0));

            // Every start button carries the same label, and only its target changes. Debug mode
            // goes to a LobbyScreen, an unplayed tutorial goes to the tutorial lobby, and
            // otherwise it goes to NetworkScreen.
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                container.Add(new BackActionButton(Strings.Instance.StartGame, null, SelectContinue, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));
            }
            else if (GameContext.GetCurrent().GetSettings().GetBool("tutorialPlayed", false) == false)
            {
                container.Add(new BackActionButton(Strings.Instance.StartGame, null, SelectPlay, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));
            }
            else
            {
                container.Add(new BackActionButton(Strings.Instance.StartGame, null, SelectLoad, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));
            }

            container.Add(new BackActionButton(Strings.Instance.Progress, null, SelectProgress, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));

            // Debug mode has no settings button. With AllowResize, settings open as a SettingsMenu
            // overlay instead of navigating to SettingsScreen.
            if (GameContext.GetCurrent().GetDebugModeFlag() == false)
            {
                if (GameContext.GetCurrent().AllowResize)
                {
                    container.Add(new BackActionButton(Strings.Instance.Settings, null, (c, p) =>
                    {
                        new SettingsMenu(p.GetAssignedController()).RefreshScreen();
                    }, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));
                }
                else
                {
                    container.Add(new BackActionButton(Strings.Instance.Settings, null, SelectSettings, Hint.Alignment.Center, Axis.Option0, Switch.Off, null, true, false));
                }
            }

            if (GameContext.GetAlwaysTrue())
            {
                // Its action clears every screen and adds an InfoScreen, so it replaces the menu
                // rather than navigating from it. The button is added to the screen directly, not
                // to the column.
                page_markAchievement = new BackActionButton(Strings.Instance.None, "", (c, p) =>
                {
                    GameContext.GetCurrent().GetRenderer().ClearScreens();
                    InfoScreen screen = new InfoScreen();
                    GameContext.GetCurrent().GetRenderer().AddScreen(screen);
                }, Hint.Alignment.BottomLeft, Axis.Option0, Switch.Off, null, true, false);
                page_markAchievement.Parent = this;
                AddChild(page_markAchievement);
                // Placed at the bottom-left corner, outside the centered column: its box ends a
                // spacing short of the column at x 0.
                page_markAchievement.Position2 = new Vector3(-6f, -4.45f, 0);
                page_markAchievement.SetPosition(new Vector3(5f, 2f, 1f));
            }

            container.Attach(this);

            // The companion from the previous build is destroyed before a new one is made. The new
            // one sits 1.25 right and 0.5 up from the info button's world position, with its goal
            // set to that same point.
            if (page_markAchievement != null)
            {
                if (page_markAchievement2 != null)
                {
                    page_markAchievement2?.Destroy();
                }
                page_markAchievement2 = new WorkerNpc(page_markAchievement);
                AddChild(page_markAchievement2);
                page_markAchievement2.Position2 = page_markAchievement.WorldPosition + new Vector3(1.25f, 0.5f, 0);
                page_markAchievement2.goalPosition = page_markAchievement2.Position2;
            }

            // Outside debug mode, the start input triggers OnPlayRequested.
            if (GameContext.GetCurrent().GetDebugModeFlag() == false)
            {
                SetStartHandler(SelectPlayRequest, true);
            }
            SetNetworked(false);

            MenuBuilder container2 = new MenuBuilder();
            container2.Attach(new Vector3(8.5f, 0, 0));

            // The highscore button needs the grid flag, and either non-debug mode or launch
            // arguments present.
            float state_renderLeft;
            if (GameContext.GetCurrent().GetShowGrid())
            {
                if (GameContext.GetCurrent().GetDebugModeFlag() == false || !string.IsNullOrEmpty(GameApp.LaunchArgs))
                {
                    page_highscore = new BackActionButton(Strings.Instance.Highscore, null, (c, p) =>
                    {
                        // The highscore menu opens through the profiler's RunOnCondition with a
                        // true condition.
                        GameApp.Profiler.RunOnCondition(true, () => MenuFactory.OpenHighscoreMenu(null, p.GetAssignedController()));
                    }, Hint.Alignment.Top, Axis.Option0, Switch.Off, null, false, false);

                    container2.Add(page_highscore);
                    // Every right-column button uses position (5, 2.5, 1) and text offset (5,
                    // 0.5).
                    state_renderLeft = 5;
                    page_highscore.SetPosition(new Vector3(state_renderLeft, 2.5f, 1));
                    page_highscore.GetTextBox().SetTextOffset(state_renderLeft, 0.5f);
                }
            }

            BackActionButton page_replay = new BackActionButton(Strings.Instance.Replay, null, (c, p) =>
            {
                MenuFactory.OpenReplayMenu(null, p.GetAssignedController(), null);
            }, Hint.Alignment.Top, Axis.Option0, Switch.Off, null, true, false);
            container2.Add(page_replay);
            float state_renderLeft2 = 5;
            page_replay.SetPosition(new Vector3(state_renderLeft2, 2.5f, 1));
            page_replay.GetTextBox().SetTextOffset(state_renderLeft2, 0.5f);

            page_highscore_achievement = new BackActionButton(Strings.Instance.Achievements, null, (c, p) =>
            {
                MenuFactory.OpenAchievementsMenu(null, p.GetAssignedController());
            }, Hint.Alignment.Top, Axis.Option0, Switch.Off, null, true, false);
            container2.Add(page_highscore_achievement);
            float state_renderLeft3 = 5;
            page_highscore_achievement.SetPosition(new Vector3(state_renderLeft3, 2.5f, 1));
            page_highscore_achievement.GetTextBox().SetTextOffset(state_renderLeft3, 0.5f);

            // Replay mode adds a full-version button that shows a VideoScreen. Outside replay
            // mode, non-debug builds add the Discord button. Debug mode without replays adds
            // neither.
            if (GameContext.EnableReplays)
            {
                BackActionButton fullVersion = new BackActionButton(Strings.Instance.None, "", (c, p) =>
                {
                    GameContext.GetCurrent().GetRenderer().AddScreen(new VideoScreen());
                }, Hint.Alignment.Top, Axis.Option0, Switch.Off, null, true, false);
                fullVersion.GetTextBox().SetColor(AssetLibrary.PaletteColorOf(93).ToVector4());
                fullVersion.GetTextBox().SetText(Strings.GetText(Strings.Instance.MoreInfoWithoutButton), null);
                container2.Add(fullVersion);
                float stena = 5;
                fullVersion.SetPosition(new Vector3(stena, 2.5f, 1));
                fullVersion.GetTextBox().SetTextOffset(stena, 0.5f);
            }
            else if (GameContext.GetCurrent().GetDebugModeFlag() == false)
            {
                // A horizontal panel holding the long Discord text, a spacer and the Discord
                // image. It is used only by the debugging dialog below.
                StackPanel discordPanel = (StackPanel)NodeBuilder.CreateStyled(new Vector4(MenuFactory2.BorderWidth), null, MenuFactory2.OverlayColor, null, null, null, null, null, Stacking.Horizontal, null)
                    .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.JoinOurDiscordLong), false), null, null, null, null, null, null, null, null, null, null, false)
                    .WithStyle(new TextLabel("    ", false), null, null, null, null, null, null, null, null, null, null, false)
                    .WithStyle(new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings("Discord"), 0.1f), null, null, null, null, null, null, Align.Right, null);

                List<Entry> discordSymbols = new List<Entry>();
                // Frame 0 of the Discord node is passed as the symbol list for the button text,
                // which gets its format argument inserted.
                discordSymbols.Add(GameContext.GetCurrent().GetScreenManager().FindNode("Discord").GetFrame(0));

                BackActionButton discordButton = new BackActionButton(Strings.Instance.None, String.Format(Strings.GetText(Strings.Instance.DiscordButton), "\uE004"), (c, p) =>
                {
                    // While debugging, the click shows the panel in a dialog. If a shutdown
                    // callback is set, it is invoked instead. Only otherwise is the invite opened
                    // through file storage.
                    if (GameApp.Debugging)
                    {
                        MenuFactory2.CreateCloseDialog("Discord!", discordPanel, () => { }, false, Strings.Instance.BtnBack);
                        return;
                    }
                    if (GameApp.OnShutdown != null)
                    {
                        GameApp.OnShutdown.Invoke();
                        return;
                    }
                    GameApp.FileStorage.OpenUrl("https://discordapp.com/invite/placeholder");
                }, Hint.Alignment.Top, Axis.Option0, Switch.Off, discordSymbols, true, false);
                container2.Add(discordButton);
                float discordLeft = 5;
                discordButton.SetPosition(new Vector3(discordLeft, 2.5f, 1));
                discordButton.GetTextBox().SetTextOffset(discordLeft, 0.5f);
            }

            // The right column is attached last, after all of its buttons are added.
            container2.Attach(this);
        }

        /// <summary>
        /// Only debug mode joins all workers, wakes them and goes to the intro. In any other
        /// mode, play is reported as unavailable.
        /// </summary>
        public void OnPlayRequested(UpdateContext context)
        {
            if (GameContext.GetCurrent().GetDebugMode())
            {
                // Every unit is assigned to the session and woken. ResetHint runs once per unit,
                // inside the loop, before the intro screen is entered.
                context.Input.GetUnits().ForEach(worker =>
                {
                    GameSession.AssignWorker(worker);
                    ((Context)worker).SetAwake(true);
                    ResetHint(context.Input);
                });
                NavigateTo(context, new IntroScreen());
                return;
            }
            GameContext.GetCurrent().ShowPlayUnavailable();
        }

        /// <summary>
        /// Forgets the buttons and the warning of the previous build, so Apply only looks at the
        /// ones built next.
        /// </summary>
        private void ResetState()
        {
            page_highscore = null;
            page_highscore_achievement = null;
            page_markAchievement = null;
            stupidControllerUserWarned = false;
        }

        /// <summary>
        /// A LobbyScreen is the start target in debug mode.
        /// </summary>
        private void SelectContinue(UpdateContext context, Worker p)
        {
            NavigateTo(context, new LobbyScreen(false, false, false, true));
        }

        private void SelectPlay(UpdateContext context, Worker p)
        {
            NavigateTo(context, new TutorialLobbyScreen());
        }

        private void SelectLoad(UpdateContext context, Worker p)
        {
            NavigateTo(context, new NetworkScreen());
        }

        private void SelectProgress(UpdateContext context, Worker p)
        {
            NavigateTo(context, new ProgressHubScreen());
        }

        private void SelectSettings(UpdateContext context, Worker p)
        {
            NavigateTo(context, new SettingsScreen());
        }

        /// <summary>
        /// Adapts OnPlayRequested to the handler shape SetStartHandler takes. The worker is
        /// ignored.
        /// </summary>
        private void SelectPlayRequest(UpdateContext context, Worker p)
        {
            OnPlayRequested(context);
        }
    }
}
