/*
 * Shows a LayoutElement as a 3D overlay that fades in and out through a four-state machine driven
 * by one Countdown timer. BeginFadeIn and BeginFadeOut restart the timer, Advance moves to Shown
 * or Hidden when it expires, and ApplyProgress turns its fraction into alpha and an offset. Draw
 * calls Update each frame, which advances the fade, keeps the content arranged and passes it the
 * focused controller. RequestClose lets this context destroy itself once hidden.
 */
namespace Interop2 {
    using Protocols;
    using Statistics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Discord;
    using Callbacks;
    using Scripting;
    using Rendering;
    using Presentation;
    using Contracts;

    public class FadeTransition : Context, Rendering.IEventListener {
        protected Vector3 currentOffset;
        protected float currentAlpha;
        public SceneNode Anchor;
        public bool RequiresAnchor;
        public FadeState GetState() { return this.state; }
        private void SetState(FadeState value) { this.state = value; }
        public Layer GetLayer() { return Layer.Back; }
        private float fadeInDuration = 0.3f;
        private float fadeOutDuration = 0.3f;
        private FadeState state = FadeState.Hidden;
        public enum FadeState {
            FadingIn = 0,
            Shown = 1,
            FadingOut = 2,
            Hidden = 3,
        }

        private LayoutElement content;
        private float scale = 1f;

        /// <summary>
        /// Set it through SetFocusedInput, which moves the Disconnected handler between controllers
        /// so it is never attached twice.
        /// </summary>
        public Controller focusedInput;
        public void SetFocusedInput(Controller input) {
            // While input is disallowed this also ignores clearing, so a disconnect leaves the
            // previous controller set and subscribed.
            if (!GameContext.GetAllowInput())
                return;
            if (focusedInput == input)
                return;
            if (focusedInput != null)
                focusedInput.Disconnected -= OnInputDisconnected;
            if (input != null)
                input.Disconnected += OnInputDisconnected;
            focusedInput = input;
        }
        public Controller GetFocusedInput() {
            if (!GameContext.GetAllowInput())
                return null;
            return focusedInput;
        }

        public Vector3 BaseOffset = new Vector3(0.0f, 0.0f, 2f);
        /// <summary>
        /// The state field starts as Hidden, so the BeginFadeIn call here always starts a timed
        /// fade; the language is recorded for the change check in Update.
        /// </summary>
        public FadeTransition(LayoutElement content, float scale) : base(Switch.Off) {
            timer = new Countdown(this.fadeInDuration, Priority.Low, null, false);
            this.content = content;
            this.scale = scale;
            this.currentLanguage = Strings.GetCurrentLanguage();
            this.BeginFadeIn();
        }
        public bool IsShown() { return this.GetState() == FadeState.Shown; }
        public bool IsNotHidden() { return this.GetState() != FadeState.Hidden; }

        public void BeginFadeIn() {
            // If already shown or fading in, the current fade is kept and not restarted.
            if (this.GetState() == FadeState.Shown || this.GetState() == FadeState.FadingIn)
                return;
            if (this.fadeInDuration == 0.0f)
                this.SetState(FadeState.Shown);
            else {
                // When a fade is reversed midway, the running timer's remaining fraction times the
                // new duration goes to Decrement on the restarted timer; a fraction of 0.4 with
                // 0.3 s gives 0.12. A stopped timer contributes zero.
                var remaining = 0.0f;
                if (this.timer.IsRunning)
                    remaining = this.timer.GetRemainingFraction();
                var elapsed = remaining * this.fadeInDuration;
                this.timer.Duration = this.fadeInDuration;
                this.timer.Start();
                this.timer.Decrement(elapsed);
                this.SetState(FadeState.FadingIn);
            }

            // Applies the timer fraction immediately instead of waiting for the next Advance; with
            // no running timer it does nothing.
            ApplyProgress();
        }

        public void RequestClose() {
            // The flag makes Update destroy this context once the fade-out reaches Hidden.
            this.closeRequested = true;
            BeginFadeOut();
        }

        public void BeginFadeOut() {
            // Mirrors BeginFadeIn with the fade-out duration, but alpha and offset are not
            // refreshed until the next Advance.
            if (this.GetState() == FadeState.Hidden || this.GetState() == FadeState.FadingOut)
                return;
            if (this.fadeOutDuration == 0.0f)
                this.SetState(FadeState.Hidden);
            else {
                var remaining = 0.0f;
                if (this.timer.IsRunning)
                    remaining = this.timer.GetRemainingFraction();
                var elapsed = remaining * this.fadeOutDuration;
                this.timer.Duration = this.fadeOutDuration;
                this.timer.Start();
                this.timer.Decrement(elapsed);
                SetState(FadeState.FadingOut);
            }
        }

        private void ApplyProgress() {
            if (!this.timer.IsRunning)
                return;
            var fadingOut = GetState() == FadeState.FadingOut;
            // GetFraction is told the fade direction. Alpha is one minus the fraction and the Y
            // offset grows with its square, so 0.5 gives alpha 0.5 and offset 0.125.
            var fraction = this.timer.GetFraction(fadingOut);
            this.currentOffset = new Vector3(0.0f, 0.5f, 0.0f) * fraction * fraction;
            this.currentAlpha = 1f - fraction;
        }

        private void Advance(GameTime gameTime) {
            this.timer.Update(gameTime);
            switch (GetState()) {
                case FadeState.FadingIn:
                    // The timer is stopped before the final alpha is set, so the ApplyProgress
                    // call below returns early and keeps the exact 1 or 0.
                    if (this.timer.IsExpired) {
                        this.timer.Stop();
                        this.currentAlpha = 1f;
                        this.SetState(FadeState.Shown);
                    }

                    break;
                case FadeState.FadingOut:
                    if (this.timer.IsExpired) {
                        this.timer.Stop();
                        this.currentAlpha = 0.0f;
                        this.SetState(FadeState.Hidden);
                    }

                    break;
            }

            this.ApplyProgress();
        }

        /// <summary>
        /// Show and Hide jump straight to the end state without a fade and leave currentOffset as
        /// it was.
        /// </summary>
        public void Show() {
            this.timer.Stop();
            SetState(FadeState.Shown);
            this.currentAlpha = 1f;
        }

        public void Hide() {
            this.timer.Stop();
            this.SetState(FadeState.Hidden);
            this.currentAlpha = 0.0f;
        }
        public void Draw(FrameContext frame) {
            // Update runs from here, so the fade and layout advance only while this context is
            // drawn.
            Update(frame);
            if (!this.RequiresAnchor && this.Anchor != null)
                return;
            if (this.GetState() == FadeState.Hidden)
                return;
            if (!this.content.IsArranged)
                return;
            var renderer = frame.Input2.Batcher;
            // The caller's sprite batch must be open on entry: it is ended here for the 3D draw
            // and begun again at the end.
            renderer.GetSpriteBatch().End();
            var position = this.BaseOffset;
            if (this.Anchor != null)
                position += this.Anchor.WorldPosition;
            var layout = new LayoutElement.LayoutContext(new Vector2(2f, 2f));
            layout.Input = GetFocusedInput();
            var size = this.content.MeasureSize(layout);
            // Alignment shifts the position by the scaled size. With scale 0.5 and width 4,
            // CenterH moves X by 1 and Right by 2; vertical alignment adds to Z instead.
            if (this.content.Alignment.HasFlag(GameEngine.Align.CenterH))
                position.X -= this.scale * size.X / 2f;
            else if (this.content.Alignment.HasFlag(GameEngine.Align.Right))
                position.X -= this.scale * size.X;
            if (this.content.Alignment.HasFlag(GameEngine.Align.CenterV))
                position.Z += this.scale * size.Y / 2f;
            else if (this.content.Alignment.HasFlag(GameEngine.Align.Down))
                position.Z += this.scale * size.Y;
            renderer.DrawSprite3D(position, this.scale);
            this.content.Draw(renderer, frame.Time, Vector2.Zero, this.currentAlpha);
            renderer.EndBatch();
            renderer.GetSpriteBatch().Begin();
        }
        public override void Initialize() { base.Initialize(); }
        public void Update(FrameContext frame) {
            // While auto-save is active the whole update is skipped, which freezes fades, closing
            // and content input.
            if (GameContext.GetCurrent().GetAutoSave())
                return;
            // Starts a fade-out and records the new language, so each change triggers only once.
            if (this.currentLanguage != Strings.GetCurrentLanguage()) {
                BeginFadeOut();
                this.currentLanguage = Strings.GetCurrentLanguage();
            }

            if (GetState() == FadeState.FadingIn || GetState() == FadeState.FadingOut)
                Advance(frame.Time);
            if (this.closeRequested && GetState() == FadeState.Hidden)
                Destroy(false);
            // Measures repeatedly until the content reports itself arranged, which Draw also
            // requires.
            while (!this.content.IsArranged) {
                var layout = new LayoutElement.LayoutContext(new Vector2(2f, 2f));
                layout.Input = GetFocusedInput();
                this.content.EnsureMeasured(layout);
            }

            this.content.Update(frame.Time, GetFocusedInput());
        }

        private void OnInputDisconnected(Controller input) { SetFocusedInput(null); }
        private bool closeRequested;
        private Countdown timer;
        private Strings.LanguageID currentLanguage;
    }
}
