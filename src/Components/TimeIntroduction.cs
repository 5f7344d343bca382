/*
 * Runs a one-time time-attack tutorial with three hints: toolbar item 1, then a world entity used
 * for mode selection, then toolbar item 3. Like the quick intro, it passes no step positions and
 * syncs its two references through high-priority senders. Unlike it, CanStart has no debug-mode
 * check, so the flag is recorded on the first call.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Effects;
using Layout;
using Profiles;
using Protocols;
using Statistics;
using Wagons;

namespace Components {
    public class TimeIntroduction : TutorialStep {
        private WorldEntity _modeSelect;
        private ToolbarPanel _loadoutSelector;
        protected Sender LeftHint;
        protected Sender RightHint;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(LeftHint, RightHint, stepVisual, (Sender)Slot);
        }

        public override void Initialize() {
            LeftHint = NetSerializers.CreateSender<ToolbarPanel>(Priority.High, context => (context as TimeIntroduction)._loadoutSelector, (context, value) => (context as TimeIntroduction)._loadoutSelector = value, FindById);
            RightHint = NetSerializers.CreateSender<WorldEntity>(Priority.High, context => (context as TimeIntroduction)._modeSelect, (context, value) => (context as TimeIntroduction)._modeSelect = value, FindById);
            base.Initialize();
        }

        public TimeIntroduction(ToolbarPanel loadoutSelector, WorldEntity modeSelect) : base(new Vector3?[0]) {
            _modeSelect = modeSelect;
            _loadoutSelector = loadoutSelector;
        }

        protected override bool CanStart() {
            if (!GameContext.GetCurrent().GetSettings().GetBool("timeIntroduction", false)) {
                GameContext.GetCurrent().GetSettings().SetBool("timeIntroduction", true);
                return true;
            }
            return false;
        }
        protected override TutorialHint CreateHint(int step) {
            switch (step) {
                case 0: {
                        if (_loadoutSelector == null) { return null; }
                        Vector2 position = _loadoutSelector.MeasureItems(1);
                        Vector2 sizing = _loadoutSelector.GetItemOffset(1);
                        Vector2 position1 = position;
                        // Anchor at item 1's right edge, half way down. For example, an item at
                        // (0.3, 0.85) with size (0.05, 0.04) gives (0.35, 0.87).
                        position1.X += sizing.X;
                        position1.Y += sizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, 0.0f);
                        // The description text is a format string, and 20 fills its first
                        // placeholder.
                        return new TutorialHint(position1, offset, string.Format(Strings.GetText(Strings.Instance.TimeAttackModeDescription), 20), position, sizing);
                    }
                case 1: {
                        if (_modeSelect == null) {
                            return null;
                        }
                        // Re-evaluated as the hint updates, so it stays 0.3 above the entity even
                        // if the entity moves.
                        Vector3 pivot() => _modeSelect.WorldPosition + new Vector3(0f, 0f, 0.3f);
                        Vector2 offset = new Vector2(0.015f, -0.003f);
                        return new TutorialHint(pivot, offset, Strings.GetText(Strings.Instance.TimeAttackModeDescription2), new Vector2(0.06f, 0.06f));
                    }
                case 2: {
                        // Returns null when no toolbar is set, leaving step 2 without a hint.
                        if (_loadoutSelector == null) { return null; }
                        Vector2 position = _loadoutSelector.MeasureItems(3);
                        Vector2 sizing = _loadoutSelector.GetItemOffset(3);
                        // The same right-edge anchor as step 0, here for item 3, with a -0.01
                        // vertical offset.
                        Vector2 position1 = position;
                        position1.X += sizing.X;
                        position1.Y += sizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, -0.01f);
                        return new TutorialHint(position1, offset, Strings.GetText(Strings.Instance.TimeAttackModeDescription4), position, sizing);
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
