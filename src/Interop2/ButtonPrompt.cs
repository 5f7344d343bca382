/*
 * Displays the current bindings of one controller button as a rich-text prompt and lets the player
 * rebind that button while its parent panel is hovered. Measure rebuilds the prompt from the live
 * bindings, so it must run before Draw uses the prompt. Update starts a rebind through the
 * controller, and the completion callback sets a flag that the next Update consumes.
 */
namespace Interop2 {
    using System;
    using Protocols;
    using Statistics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Callbacks;
    using Discord;
    using Contracts;
    using Effects;

    internal class ButtonPrompt : LayoutElement, IStatisticsFlags {
        private bool rebound;
        private bool allowRebind;
        private ControllerState.Button button;
        /// <summary>
        /// Despite its name, holds the value set through FontScale and returned by
        /// GetHorizontalSpace, and multiplies the text size in Measure and Draw.
        /// </summary>
        private float opacity = 1f;
        private TimeSpan lastReboundTime = new TimeSpan(0L);
        private ShapeTimeline prompt;
        private SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
        public ButtonPrompt(ControllerState.Button button, bool allowRebind = true) {
            this.button = button;
            this.allowRebind = allowRebind;
        }
        public bool AutoWidth { set { } }
        public float GetHorizontalSpace() { return this.opacity; }
        public float FontScale { set { this.opacity = value; } }
        public override Vector2 Measure(LayoutContext context) {
            var bindings = context.Input.GetButtonBindings(this.button);
            var format = "";
            // Joins one placeholder per binding with slashes: three bindings give "{0}/{1}/{2}",
            // and no bindings give an empty format.
            for (var index = 0; index < bindings.Count; index++)
                if (index < bindings.Count - 1)
                    format = format + "{" + index + "}/";
                else
                    format = format + "{" + index + "}";
            this.prompt = Strings.BuildPromptFromBindings(format, bindings);
            if (this.font == null)
                return Vector2.Zero;
            return LanguageExtensions.MeasureText(this.font, this.prompt.Name()) * LayoutElement.MinimumStep * this.GetHorizontalSpace();
        }

        private void OnRebound() {
            this.OwnerNode.EnabledColor = MenuFactory2.PanelColor;
            this.rebound = true;
        }

        public override bool Update(GameTime gameTime, Controller input) {
            // Runs on the first Update after OnRebound: it stamps the time that starts the 0.3 s
            // cooldown below, requests two pending frames and calls Reset.
            if (this.rebound) {
                this.lastReboundTime = gameTime.TotalGameTime;
                this.rebound = false;
                GameContext.GetCurrent().GetRenderer().PendingFrames = 2;
                Reset();
            }
            else if (this.allowRebind && (Parent as StackPanel).IsHovered &&
                     (gameTime.TotalGameTime - this.lastReboundTime > TimeSpan.FromSeconds(0.3))) {
                // Requires Parent to be a StackPanel. A held accept starts a rebind with false and
                // a secondary-action press starts one with true, both with OnRebound as callback;
                // the branch returns true even if neither button fired.
                if (input.ConsumeHeld(ControllerState.Button.MenuAccept, true)) {
                    input.BindAction(this.button, false, new Action(OnRebound));
                    this.OwnerNode.EnabledColor = new Color(238, 183, 23, 255);
                }
                else if (input.ConsumePress(ControllerState.Button.SecondaryAction, true))
                    input.BindAction(this.button, true, new Action(OnRebound));
                return true;
            }
            return false;
        }

        public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha) {
            // Uses the same scale as Measure so the drawn text matches the measured size; shapes
            // are taken at a new, zero GameTime rather than the frame time.
            renderer.DrawRichText2D(this.prompt.Name(), this.prompt.GetShapesAt(new GameTime()), position, Vector2.Zero, this.font, LayoutElement.MinimumStep * this.GetHorizontalSpace(),
                Color.White * alpha, Axis.Option0);
        }
    }
}
