/*
 * Shows the character portrait of the player whose session uses the given controller, and draws
 * nothing until such a player is matched. Measure and Update both look up that session and reload
 * the texture only when the player index changes, so the portrait follows whatever controller the
 * layout passes in. A null controller in Update resets the node and hides the portrait until a
 * controller is matched again.
 */
namespace Presentation {
    using Protocols;
    using Statistics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Support;
    using Contracts;
    using Callbacks;
    using Discord;
    using Interop2;

    internal class WorkerPortrait : ScalableNode {
        private bool hasWorker;
        public WorkerPortrait() {
            Texture = GameContext.GetCurrent().GetScreenManager().LoadSettings("Characters/Worker_0");
            Scale = 0.04f;
            Padding.Z = 0.01f;
        }

        /// <summary>
        /// Starts at -1 so the first matched player, even index 0, loads its texture and sets
        /// hasWorker.
        /// </summary>
        private int workerIndex = -1;

        public override Vector2 Measure(LayoutContext context) {
            if (context.Input != null)
                foreach (var session in GameSession.GetAll()) {
                    if (session.Controller == context.Input) {
                        if (this.workerIndex != session.GetPlayerIndex()) {
                            // The asset name is the prefix followed by the player index, so player
                            // 2 loads "Characters/Worker_2".
                            Texture = GameContext.GetCurrent().GetScreenManager().LoadSettings("Characters/Worker_" + session.GetPlayerIndex());
                            this.hasWorker = true;
                            this.workerIndex = session.GetPlayerIndex();
                        }

                        break;
                    }
                }

            return base.Measure(context);
        }

        public override bool Update(GameTime gameTime, Controller input) {
            // With no controller, a shown portrait is reset once; later null calls skip Reset
            // because it clears hasWorker.
            if (input != null) {
                foreach (var session in GameSession.GetAll()) {
                    if (session.Controller == input) {
                        if (this.workerIndex != session.GetPlayerIndex()) {
                            Texture = GameContext.GetCurrent().GetScreenManager().LoadSettings("Characters/Worker_" + session.GetPlayerIndex());
                            this.hasWorker = true;
                            this.workerIndex = session.GetPlayerIndex();
                        }

                        break;
                    }
                }

                if (input.ConsumeHeld(ControllerState.Button.GameDown, false))
                    this.colorIndex++;
                if (input.ConsumeHeld(ControllerState.Button.GameUp, false))
                    this.colorIndex--;
            }
            else if (this.hasWorker)
                Reset();
            return base.Update(gameTime, input);
        }
        public override void Reset() {
            base.Reset();
            this.hasWorker = false;
            this.workerIndex = -1;
        }
        public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha) {
            // Until a player is matched, the default texture set in the constructor is loaded but
            // never drawn.
            if (this.hasWorker) {
                base.Draw(renderer, gameTime, position, alpha);
            }
        }

        private int colorIndex = 1;
    }
}
