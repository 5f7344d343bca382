/*
 * Runs a one-time quick-mode tutorial with two hints: first at the leftmost loadout toolbar item,
 * then over a world entity used for mode selection. It passes no step positions to the base, so
 * both anchors come from the referenced objects. Those objects are also synced through
 * high-priority senders that Serialize writes out.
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
    public class QuickIntroduction : TutorialStep {
        private WorldEntity _modeSelect;
        private ToolbarPanel _loadoutSelector;
        protected Sender LeftHint;
        protected Sender RightHint;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(LeftHint, RightHint, stepVisual, (Sender)Slot);
        }

        public override void Initialize() {
            LeftHint = NetSerializers.CreateSender<ToolbarPanel>(Priority.High, context => (context as QuickIntroduction)._loadoutSelector, (context, value) => (context as QuickIntroduction)._loadoutSelector = value, FindById);
            RightHint = NetSerializers.CreateSender<WorldEntity>(Priority.High, context => (context as QuickIntroduction)._modeSelect, (context, value) => (context as QuickIntroduction)._modeSelect = value, FindById);
            base.Initialize();
        }

        public QuickIntroduction(ToolbarPanel loadoutSelector, WorldEntity modeSelect) : base(new Vector3?[0]) {
            _modeSelect = modeSelect;
            _loadoutSelector = loadoutSelector;
        }

        protected override bool CanStart() {
            // In debug mode this returns false before setting the flag, so the intro stays pending
            // for a later non-debug run. Otherwise it records the flag and starts.
            if (!GameContext.GetCurrent().GetSettings().GetBool("quickIntroduction", false)) {
                if (!GameContext.GetCurrent().GetDebugModeFlag()) {
                    GameContext.GetCurrent().GetSettings().SetBool("quickIntroduction", true);
                } else {
                    return false;
                }
                return true;
            }
            return false;
        }

        protected override TutorialHint CreateHint(int step) {
            switch (step) {
                case 0: {
                        if (_loadoutSelector == null) {
                            return null;
                        }
                        Vector2 position = _loadoutSelector.MeasureItems(0);
                        Vector2 sizing = _loadoutSelector.GetItemOffset(0);
                        Vector2 position1 = position;
                        // Right edge, vertical middle of item 0. For example, an item at (0.1,
                        // 0.8) with size (0.06, 0.04) gives (0.16, 0.82).
                        position1.X += sizing.X;
                        position1.Y += sizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, 0.0f);
                        return new TutorialHint(position1, offset, Strings.GetText(Strings.Instance.TutorialQuick0), position, sizing);
                    }
                case 1: {
                        if (_modeSelect == null) {
                            return null;
                        }
                        // A local function, so the hint follows the entity and stays 0.3 above it
                        // each time it is evaluated.
                        Vector3 func() => _modeSelect.WorldPosition + new Vector3(0f, 0f, 0.3f);
                        Vector2 offset = new Vector2(0.015f, -0.003f);
                        return new TutorialHint(func, offset, Strings.GetText(Strings.Instance.TutorialQuick1), new Vector2(0.06f, 0.06f));
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
