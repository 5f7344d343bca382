/*
 * Shows a wait panel while a replay is fast-forwarded until a caller-supplied condition on the
 * world's LevelBase holds. The static Open methods turn a requested action count or track kind
 * into that condition, close the parent panel, and add the loading screen from the parent's
 * OnClosed callback. Each instance alternates with rendering: Draw sets frameRendered, then Update
 * advances the replay in up to 30 batches and refreshes the progress label. Once the condition
 * holds or back is pressed, the next Draw runs 30 catch-up world frames, restores normal playback
 * speed and exits. Initialize and Unload set and then clear the user session's isDisabled flag,
 * fixed time stepping and the replay's suspension.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;
using GameSession = Scripting.GameSession;

namespace Entities
{
    public partial class LoadingScreen : OptInPanel
    {
        // --- STATIC ---

        private static StackPanel BuildPanel(out TextLabel progressLabel)
        {
            // This is static and hands the label back through out because the panel must exist for
            // the base constructor call before any instance field can be set; the constructor then
            // stores the label. The layout is a centred column holding a please-wait row with the
            // Loading sprite, a horizontal row with the Loading text, the progress label and the
            // meters abbreviation, and a back menu with a Close button.
            progressLabel = new TextLabel("", false);
            return (StackPanel)NodeBuilder.CreateStyled(null, null, null, null, null, null, GameEngine.Align.CenterV | GameEngine.Align.CenterH, GameEngine.AxisMatch.None, null, null)
                .WithStyle((StackPanel)NodeBuilder.CreateToggle()
                        .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.PleaseWait), false), null, null, null, null, null, null, null, null, null, null, false)
                        .WithStyle(new RichText(new ShapeTimeline("\uE000", new List<SpriteAnimation>
                        {
                            GameContext.GetCurrent().GetScreenManager().FindNode("Loading")
                        }), false), null, null, null, null, null, null, null, null, null, null),
                    new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), MenuFactory2.PanelColor, null, null, null, null, null, null, null, null, 0.4f)
                .WithStyle((StackPanel)NodeBuilder.Create()
                        .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.Loading), false), null, null, null, null, null, null, null, null, null, null, false)
                        .WithStyle(progressLabel, null, null, null, null, null, null, null, null, null, null, false)
                        .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.MetersAbrv), false), null, null, null, null, null, null, null, null, null, null, false),
                    new Vector4(MenuFactory2.BorderWidth), null, new Color(105, 105, 105, 255), null, null, null, GameEngine.Align.CenterV | GameEngine.Align.CenterH, null, GameEngine.Stacking.Horizontal, null, null, null)
                .WithStyle(MenuFactory2.BuildBackMenu(Strings.Instance.BtnClose), null, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Targets the current action count plus levels, clamped to Profile.Score - 5 once it
        /// reaches Profile.Score. For example, 100 actions, levels 50 and Score 120 give 150, which
        /// reaches 120, so the target becomes 115. With no LevelBase the count starts at 0.
        /// </summary>
        public static void OpenAtLevel(OptInPanel parent, ReplayScreen replay, int levels)
        {
            int minLevel = 0;
            LevelBase level = replay.GetWorld().FindEntity<LevelBase>();
            if (level != null)
            {
                minLevel = level.GetActionCount();
            }
            minLevel = minLevel + levels;
            if (minLevel >= replay.GetReplay().Profile.Score)
            {
                minLevel = replay.GetReplay().Profile.Score - 5;
            }
            LoadingScreen screen = new LoadingScreen(replay,
                (LevelBase current) =>
                current.GetActionCount() >= minLevel);
            // The loading screen is not added here but when the parent invokes OnClosed.
            parent.ExitScreen();
            parent.OnClosed = () =>
            {
                GameContext.GetCurrent().GetRenderer().AddScreen(screen);
            };
        }

        /// <summary>
        /// Option1 is handled by resetting the replay instead of fast-forwarding. Otherwise nothing
        /// happens if the current track kind already equals target or, by the walk below, comes
        /// after it. With no LevelBase these checks are skipped.
        /// </summary>
        public static void OpenAtState(OptInPanel parent, ReplayScreen replay, Kind target)
        {
            if (target == Kind.Option1)
            {
                replay.ResetReplay();
                return;
            }
            LevelBase level = replay.GetWorld().FindEntity<LevelBase>();
            if (level != null)
            {
                Kind current = level.Map.Tracks[0].GetTrainClass();
                if (current == target)
                {
                    return;
                }
                Kind kind = Kind.Option1;
                // Option6 is only reachable from an outdoor kind and is not checked against the
                // NextBiome order.
                if (target == Kind.Option6)
                {
                    if (!BiomeExtensions.IsOutdoor(current))
                    {
                        return;
                    }
                }
                else
                {
                    // Walks kinds from Option1 using NextBiome. Meeting target first means it lies
                    // behind the current kind; meeting current first means target is ahead.
                    // Reaching Option8 without matching either ends the search.
                    while (true)
                    {
                        if (kind == target)
                        {
                            return;
                        }
                        if (kind == current)
                        {
                            break;
                        }
                        if (kind == Kind.Option8)
                        {
                            return;
                        }
                        kind = BiomeExtensions.NextBiome(kind);
                    }
                }
            }
            // Every target stops at action count Score - 5 at the latest. Option6 also stops as
            // soon as the kind is no longer outdoor.
            int targetLevel = replay.GetReplay().Profile.Score - 5;
            LoadingScreen screen;
            if (target != Kind.Option6)
            {
                screen = new LoadingScreen(replay,
                    (LevelBase l) =>
                    l.Map.Tracks[0].GetTrainClass() == target || !(l.GetActionCount() < targetLevel));
            }
            else
            {
                screen = new LoadingScreen(replay,
                    (LevelBase l) =>
                    l.Map.Tracks[0].GetTrainClass() == target || l.GetActionCount() >= targetLevel || !BiomeExtensions.IsOutdoor(l.Map.Tracks[0].GetTrainClass()));
            }
            parent.ExitScreen();
            parent.OnClosed = () =>
            {
                GameContext.GetCurrent().GetRenderer().AddScreen(screen);
            };
        }

        /// <summary>
        /// Fast-forwards until the first track's kind differs from the current one, or the action
        /// count reaches Score - 5. The current kind is Option1 when there is no LevelBase.
        /// </summary>
        public static void OpenDefault(OptInPanel parent, ReplayScreen replay)
        {
            Kind state = Kind.Option1;
            LevelBase level = replay.GetWorld().FindEntity<LevelBase>();
            if (level != null)
            {
                state = level.Map.Tracks[0].GetTrainClass();
            }
            int maxLevel = replay.GetReplay().Profile.Score - 5;
            LoadingScreen screen = new LoadingScreen(replay,
                (LevelBase l) =>
                l.Map.Tracks[0].GetTrainClass() != state || !(l.GetActionCount() < maxLevel));
            parent.ExitScreen();
            parent.OnClosed = () =>
            {
                GameContext.GetCurrent().GetRenderer().AddScreen(screen);
            };
        }

        // -- CURRENT INSTANCE --

        bool frameRendered;
        bool finished;
        TextLabel progressLabel;
        ReplayScreen replay;
        /// <summary>
        /// Checked against the live LevelBase before each batch; fast-forwarding ends once it
        /// returns true.
        /// </summary>
        Func<LevelBase, bool> condition;
        /// <summary>
        /// Cached LevelBase, looked up again whenever it is null or marked Removed, since advancing
        /// the replay can replace it.
        /// </summary>
        LevelBase level;
        Thread loaderThread;

        /// <summary>
        /// The panel that fast-forwards the replay until condition holds for its level.
        /// </summary>
        public LoadingScreen(ReplayScreen replay, Func<LevelBase, bool> condition) : base(BuildPanel(out TextLabel label))
        {
            this.progressLabel = label;
            this.replay = replay;
            this.condition = condition;
        }

        /// <summary>
        /// Turning IsFixedTimeStep off lets XNA call Update and Draw as often as it can instead of
        /// at a fixed rate. frameRendered starts false so the first Update waits for a Draw.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            GameContext.GetCurrent().GetUserSession().isDisabled = true;
            GameContext.GetCurrent().Game.IsFixedTimeStep = false;
            this.UpdateFrame();
            this.replay.isSuspended = true;
            this.frameRendered = false;
        }

        /// <summary>
        /// Restores the three settings that Initialize changed.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            GameContext.GetCurrent().GetUserSession().isDisabled = false;
            GameContext.GetCurrent().Game.IsFixedTimeStep = true;
            this.replay.isSuspended = false;
        }

        /// <summary>
        /// Game time of the last fast-forwarding Update, which Draw reuses for its catch-up world
        /// updates.
        /// </summary>
        GameTime lastGameTime;

        /// <summary>
        /// Does work only once per drawn frame, so the panel and progress label are redrawn between
        /// batches.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!this.frameRendered)
            {
                return;
            }
            this.frameRendered = false;
            GameSession session = this.replay.GetWorld();
            this.lastGameTime = gameTime;
            // Each batch calls Advance(30, ...), at most 30 times per frame. If the condition
            // first holds after the 30th call, steps is 0 here; the next Update then exits the
            // loop at once with steps still 30 and finishes.
            int steps = 30;
            while (this.level == null || !this.condition(this.level))
            {
                // condition is only called once a LevelBase exists; until then the loop keeps
                // advancing.
                if (this.level == null || this.level.Removed)
                {
                    this.level = session.FindEntity<LevelBase>();
                }
                this.replay.GetReplay().Advance(30, gameTime);
                if (--steps == 0)
                {
                    break;
                }
                this.Input.Update(gameTime);
                // Pressing back ends fast-forwarding early. Because steps is still above 0, this
                // counts as finished at the current position.
                if (this.Input.IsTriggered(ControllerState.Button.MenuBack, false, null))
                {
                    break;
                }
            }
            if (this.level == null || this.level.Removed)
            {
                this.level = session.FindEntity<LevelBase>();
            }
            // A value above 0 means the loop stopped on the condition or on back, not on the batch
            // limit.
            if (steps > 0)
            {
                ((IScreen)this.replay).Update(this.replay.GetReplay().CurrentTime);
                this.finished = true;
                return;
            }
            // Otherwise shows progress as the level id text for the head car's layer, followed by
            // the current action count.
            if (this.level != null)
            {
                this.progressLabel.ReplaceText(string.Format(" {0} / {1} ", Strings.GetText(BiomeExtensions.ToLevelId(((SceneObject)this.level.Map.Tracks[0].GetHeadCar()).GetLayer())), this.level.GetActionCount()));
                this.progressLabel.Reset();
            }
        }

        /// <summary>
        /// Setting frameRendered here releases the next Update. Once finished, it runs 30 world
        /// updates and draws with the saved game time, destroying every Emitter after each pass. It
        /// then returns playback to normal speed and exits, falling back to the current gameTime
        /// when the replay has no CurrentTime.
        /// </summary>
        public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
        {
            base.Draw(target, renderer, gameTime);
            this.frameRendered = true;
            if (this.finished)
            {
                for (int i = 0; i < 30; i++)
                {
                    this.replay.GetWorld().Update(this.lastGameTime);
                    this.replay.GetWorld().Draw(target, renderer, this.replay.GetReplay().CurrentTime ?? gameTime);
                    foreach (Emitter emitter in this.replay.GetWorld().EnumerateOfType<Emitter>())
                    {
                        emitter.Destroy(false);
                    }
                }
                this.replay.GetReplay().PlaybackSpeed = 1.0;
                this.ExitScreen();
            }
        }
    }
}
