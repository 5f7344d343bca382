/*
 * Runs a one-time tutorial that introduces a bot worker through three hints anchored above the
 * bot. Apply waits for the blocking step, this step's active flag and the game's ready state. It
 * then picks a completion test for the current hintIndex and hands it to UpdateBubbleText. That
 * method shows the hint from CreateHint, follows it with a HelpHint, and uses two countdowns to
 * pace the move to the next hintIndex. The third hint is left to the base step logic, and
 * hintIndex 3 deactivates the step.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Effects;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Components {
    public class BotIntroduction : TutorialStep {
        private Worker _bot;
        private Worker _player;
        private TutorialStep _blockingStep;
        private bool _hintShown;
        private bool _helpShown;
        private HelpHint _helpHint;
        /// <summary>
        /// Started once the current hint's goal is met. Its expiry, not the goal itself, increments
        /// hintIndex.
        /// </summary>
        private readonly Countdown BabelHoldTimer = new Countdown(1f, Priority.Low, null, false);
        /// <summary>
        /// Started when the HelpHint appears. On expiry it closes the HelpHint, which lets the
        /// hint-then-help cycle restart.
        /// </summary>
        private readonly Countdown BabelTimer = new Countdown(10f, Priority.Low, null, false);

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(stepVisual, (Sender)Slot);
        }

        public BotIntroduction(TutorialStep blockingStep, Worker bot, Worker player) : base(Switch.Off, new Vector3?[0]) {
            _blockingStep = blockingStep;
            _bot = bot;
            _player = player;
        }

        protected override bool CanStart() {
            // The flag is set as soon as the intro may start, so it runs once per settings store.
            // In debug mode this returns false without setting the flag, so a later non-debug
            // session still gets the intro.
            if (!GameContext.GetCurrent().GetSettings().GetBool("BotIntroduction", false)) {
                if (!GameContext.GetCurrent().GetDebugModeFlag()) {
                    GameContext.GetCurrent().GetSettings().SetBool("BotIntroduction", true);
                    return true;
                }
            }

            return false;
        }

        protected override TutorialHint CreateHint(int step) {
            switch (step) {
                case 0: {
                        _bot.stateMachine.Mode = WagonWorkPlanner.WorkMode.Neutral;
                        // A local function rather than a value, so the hint re-reads the bot's
                        // position and stays 0.7 above it while the bot moves.
                        Vector3 func() => _bot.WorldPosition + new Vector3(0f, 0f, 0.7f);
                        Vector2 offset = new Vector2(0.03f, -0.003f);
                        return new TutorialHint(func, offset, Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.TutorialBot0), new ControllerState.Button[] { ControllerState.Button.EmojiTrigger, ControllerState.Button.Move }), new Vector2(0.08f, 0.08f), ControllerState.Button.EmojiTrigger);
                    }
                case 1: {
                        Vector3 func() => _bot.WorldPosition + new Vector3(0f, 0f, 0.7f);
                        Vector2 offset = new Vector2(0.03f, -0.003f);
                        return new TutorialHint(func, offset, Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.TutorialBot1), new ControllerState.Button[] { ControllerState.Button.PingStart }), new Vector2(0.08f, 0.08f), ControllerState.Button.PingStart);
                    }
                case 2: {
                        // Placed higher and built with no button, unlike steps 0 and 1.
                        Vector3 func() => _bot.WorldPosition + new Vector3(0, 0, 2.9f);
                        Vector2 offset = new Vector2(0.03f, -0.003f);
                        return new TutorialHint(func, offset, Strings.GetText(Strings.Instance.TutorialBot2), new Vector2(0.08f, 0.08f));
                    }
                default: {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Cycles the current hint: show it, show a HelpHint when it finishes, then start again
        /// when the help finishes. Once readyToAdvance holds, the help closes and the hold
        /// countdown runs. When that countdown expires, hintIndex moves on with all flags reset, so
        /// the next call creates the next hint.
        /// </summary>
        private void UpdateBubbleText(UpdateContext context, bool readyToAdvance) {
            if (!_hintShown) {
                currentHint = CreateHint(hintIndex);
                GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)currentHint);
                _hintShown = true;
            }
            if (!_helpShown && _hintShown && currentHint.GetState() == IScreen.ActionState.Finished) {
                _helpHint = new HelpHint();
                GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)_helpHint);
                _helpShown = true;
                BabelTimer.Start();
            }
            // The hold check keeps the cycle from restarting while the step waits to advance.
            if (_helpShown && _helpHint.GetState() == IScreen.ActionState.Finished && !BabelHoldTimer.IsRunning) {
                _hintShown = false;
                _helpShown = false;
            }
            if (BabelTimer.IsExpired) {
                BabelTimer.Stop();
                _helpHint.ExitScreen();
            }
            if (readyToAdvance & !BabelHoldTimer.IsRunning) {
                BabelHoldTimer.Start();
                _helpHint?.ExitScreen();
            }
            // Both countdowns advance after the start checks, so one started this frame already
            // counts this frame's time.
            BabelHoldTimer.Update(context.Time);
            BabelTimer.Update(context.Time);
            if (BabelHoldTimer.IsExpired) {
                hintIndex++;
                BabelHoldTimer.Stop();
                BabelTimer.Stop();
                _hintShown = false;
                _helpShown = false;
                _helpHint = null;
            }
        }

        public override void Apply(UpdateContext context) {
            // Skip while an earlier step is active, while this step is inactive, or once the game
            // reports ready.
            if (_blockingStep != null && _blockingStep.IsActive || !IsActive || GameContext.GetCurrent().GetIsReady()) {
                return;
            }
            switch (hintIndex) {
                case 0: {
                        UpdateBubbleText(context, _player.HasBehaviors());
                    }
                    break;
                case 1: {
                        // Hint 1 completes when the interaction menu has a finished line and no
                        // pending draft.
                        UpdateBubbleText(context, _player.GetInteractionMenu().FinishedLine() != null && !_player.GetInteractionMenu().HasDraft());
                    }
                    break;
                case 2: {
                        // Repeats on every Apply pass while hintIndex is 2, since this hint
                        // bypasses UpdateBubbleText.
                        _bot.ShowMessage("Warning", 5f);
                        base.Apply(context);
                    }
                    break;
                case 3: {
                        IsActive = false;
                    }
                    break;
            }
        }
    }
}
