/*
 * Runs a one-time versus-mode tutorial with two hints. The first sits beside the first loadout
 * toolbar item, the second above the cannon wagon used for mode selection. Both references are
 * exposed through high-priority network senders, and Serialize writes them with the step visual
 * and slot.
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
    public class PvpIntroduction : TutorialStep {
        protected Sender LeftHint;
        protected Sender RightHint;
        private CannonWagon _modeSelect;
        private ToolbarPanel _loadoutSelector;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(LeftHint, RightHint, stepVisual, (Sender)Slot);
        }

        public override void Initialize() {
            // The senders are created before base.Initialize here, the reverse of the order in
            // EndlessIntroduction.
            LeftHint = NetSerializers.CreateSender<ToolbarPanel>(Priority.High, context => (context as PvpIntroduction)._loadoutSelector, (context, value) => (context as PvpIntroduction)._loadoutSelector = value, FindById);
            RightHint = NetSerializers.CreateSender<CannonWagon>(Priority.High, context => (context as PvpIntroduction)._modeSelect, (context, value) => (context as PvpIntroduction)._modeSelect = value, FindById);
            base.Initialize();
        }

        /// <summary>
        /// The wagon's position, or null when there is no wagon, becomes the single step position.
        /// </summary>
        public PvpIntroduction(ToolbarPanel loadoutSelector, CannonWagon modeSelect) : base(new Vector3?[] { modeSelect?.WorldPosition }) {
            _modeSelect = modeSelect;
            _loadoutSelector = loadoutSelector;
        }

        protected override bool CanStart() {
            // There is no debug-mode check: the flag is recorded on the first call, so the intro
            // starts once per settings store.
            if (!GameContext.GetCurrent().GetSettings().GetBool("PvPIntroduction", false)) {
                GameContext.GetCurrent().GetSettings().SetBool("PvPIntroduction", true);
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
                        // Anchor at the item's right edge, half way down. The raw position and
                        // size still describe the highlighted item.
                        position1.X += sizing.X;
                        position1.Y += sizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, 0.0f);
                        return new TutorialHint(position1, offset, Strings.GetText(Strings.Instance.TutorialVS0), position, sizing);
                    }
                case 1: {
                        if (_modeSelect == null) {
                            return null;
                        }
                        // A value copy raised by 0.6 at creation, so this hint does not follow the
                        // wagon if it moves.
                        Vector3 drawLocation = _modeSelect.WorldPosition;
                        drawLocation.Z += 0.6f;
                        Vector2 offset = new Vector2(0.025f, 0.0f);
                        return new TutorialHint(drawLocation, offset, Strings.GetText(Strings.Instance.TutorialVS1), new Vector2(0.08f, 0.08f));
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
