/*
 * Runs a one-time sandbox tutorial of two hints, placed from the two world pivots given to the
 * constructor. It has no other references to sync.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Effects;
using Profiles;
using Protocols;

namespace Components {
    public class SandboxIntroduction : TutorialStep {
        public override void Serialize(ref LqBuffer buffer) {
            buffer.PushAll(stepVisual, (Sender)Slot);
        }
        /// <summary>
        /// The pivots go in trizmo first, spawn second. CreateHint indexes stepPositions[0] and [1]
        /// with no guard, so both entries must exist.
        /// </summary>
        public SandboxIntroduction(Vector3 spawnPivot, Vector3 trizmoPivot) : base(new Vector3?[] { trizmoPivot, spawnPivot }) {
        }
        protected override bool CanStart() {
            if (!GameContext.GetCurrent().GetSettings().GetBool("SandboxIntroduction", false)) {
                GameContext.GetCurrent().GetSettings().SetBool("SandboxIntroduction", true);
                return true;
            }
            return false;
        }

        protected override TutorialHint CreateHint(int step) {
            switch (step) {
                case 0: {
                        // Both hints shift their pivot by +2.6 on X and -0.9 on Y and keep its Z.
                        // Being value copies, they do not move afterwards.
                        Vector3 building = stepPositions[0];
                        building.X += 2.6f;
                        building.Y -= 0.9f;
                        Vector2 offset = new Vector2(0.025f, -0.0f);
                        return new TutorialHint((building), offset, Strings.GetText(Strings.Instance.TutorialSandbox0), new Vector2(0.08f, 0.08f));
                    }
                case 1: {
                        Vector3 building = stepPositions[1];
                        building.X += 2.6f;
                        building.Y -= 0.9f;
                        Vector2 offset = new Vector2(0.04f, -0.010f);
                        return new TutorialHint((building), offset, Strings.GetText(Strings.Instance.TutorialSandbox1), new Vector2(0.13f, 0.10f));
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
