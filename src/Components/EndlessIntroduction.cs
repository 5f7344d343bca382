/*
 * Runs a one-time endless-mode tutorial with five hints. Three point at toolbar items 0, 3 and 1,
 * one at the pivot part's position given to the base constructor, and one beside the character.
 * The toolbar and character references are wrapped in high-priority network senders, and FindById
 * resolves them on read. Serialize writes these senders with the step visual and slot.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Effects;
using Game.Terrain;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Statistics;

namespace Components {
    public class EndlessIntroduction : TutorialStep {
        protected Sender LeftHint;
        protected Sender RightHint;
        private Character _character;
        private ToolbarPanel _toolbar;

        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(LeftHint, RightHint, stepVisual, (Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            // The getter and setter lambdas let each sender read and replace the toolbar reference
            // on whichever instance FindById resolves, so the field must stay non-readonly.
            LeftHint = NetSerializers.CreateSender<ToolbarPanel>(Priority.High, context => (context as EndlessIntroduction)._toolbar, (context, value) => (context as EndlessIntroduction)._toolbar = value, FindById);
            RightHint = NetSerializers.CreateSender<Character>(Priority.High, context => (context as EndlessIntroduction)._character, (context, value) => (context as EndlessIntroduction)._character = value, FindById);
        }

        /// <summary>
        /// A missing pivot part becomes a null entry in the step position array.
        /// </summary>
        public EndlessIntroduction(ToolbarPanel toolbar, ScrewPart pivotPart, Character character) : base(new Vector3?[] { pivotPart?.WorldPosition }) {
            _character = character;
            _toolbar = toolbar;
        }

        protected override bool CanStart() {
            // There is no debug-mode check here: the flag is set and the intro starts on the first
            // call.
            if (!GameContext.GetCurrent().GetSettings().GetBool("EndlessIntroductionBeta", false)) {
                GameContext.GetCurrent().GetSettings().SetBool("EndlessIntroductionBeta", true);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each case returns null when the object it points at is missing, so that step gets no
        /// hint.
        /// </summary>
        protected override TutorialHint CreateHint(int step) {
            switch (step) {
                case 0: {
                        if (_toolbar == null) { return null; }
                        Vector2 vector = _toolbar.MeasureItems(0);
                        Vector2 tileSizing = _toolbar.GetItemOffset(0);
                        // The anchor is the item's right edge at half its height. For example, an
                        // item at (0.2, 0.9) with size (0.05, 0.04) gives (0.25, 0.92). The raw
                        // position and size are also passed to the hint.
                        Vector2 position = vector;
                        position.X += tileSizing.X;
                        position.Y += tileSizing.Y / 2f;
                        Vector2 offset = new Vector2(-0.045f, 0.0f);
                        return new TutorialHint(position, offset, Strings.GetText(Strings.Instance.TutorialEndless0), vector, tileSizing);
                    }
                case 1: {
                        // Guards against a missing or empty position list before indexing it.
                        if (stepPositions == null || stepPositions.Count == 0) {
                            return null;
                        }
                        Vector3 worldPosition = stepPositions[0];
                        // Z is replaced by a fixed 0.5, not added to. Vector3 is a struct, so the
                        // stored position stays unchanged.
                        worldPosition.Z = 0.5f;
                        Vector2 offset = new Vector2(0.006f, -0.005f);
                        return new TutorialHint(worldPosition, offset, Strings.GetText(Strings.Instance.TutorialEndless1), new Vector2(0.06f, 0.06f));
                    }
                case 2: {
                        if (_toolbar == null) { return null; }
                        Vector2 vector = _toolbar.MeasureItems(3);
                        Vector2 tileSizing = _toolbar.GetItemOffset(3);
                        Vector2 position = vector;
                        position.X += tileSizing.X;
                        position.Y += tileSizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, -0.01f);
                        return new TutorialHint(position, offset, Strings.GetText(Strings.Instance.TutorialEndless2), vector, tileSizing);
                    }
                case 3: {
                        if (_character == null) { return null; }
                        // Read once at creation, so this hint stays where the character stood, at
                        // height 1 and 0.5 lower on X.
                        Vector3 worldPosition = _character.WorldPosition;
                        worldPosition.Z = 1f;
                        worldPosition.X -= 0.5f;
                        Vector2 offset = new Vector2(0.035f, 0.0f);
                        return new TutorialHint(worldPosition, offset, Strings.GetText(Strings.Instance.TutorialEndless3), new Vector2(0.12f, 0.12f));
                    }
                case 4: {
                        if (_toolbar == null) { return null; }
                        Vector2 vector = _toolbar.MeasureItems(1);
                        Vector2 tileSizing = _toolbar.GetItemOffset(1);
                        Vector2 position = vector;
                        position.X += tileSizing.X;
                        position.Y += tileSizing.Y / 2f;
                        Vector2 offset = new Vector2(0.005f, 0.0f);
                        return new TutorialHint(position, offset, Strings.GetText(Strings.Instance.TutorialEndless4), vector, tileSizing);
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
