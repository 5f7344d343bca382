/*
 * Plays a gameplay video in a loop with its own music track until the player leaves. Initialize
 * loads the font, back prompt and music, plays the music at the session's effective volume and
 * starts the video. Draw pulls the latest video frame each call and restarts both video and music
 * once the video has stopped. Unload disposes the player and stops the music.
 */
namespace Interop2 {
    using Protocols;
    using Statistics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Media;
    using System;
    using Support;
    using Contracts;
    using Callbacks;
    using Discord;
    using Profiles;

    public class VideoScreen : IScreen {
        private Song music;
        private const string VideoFile = "Gameplay.ogv";
        private VideoPlayer player = new VideoPlayer();

        private SpriteFont font;

        private ShapeTimeline backPrompt;

        private Texture2D frame;

        public override void Initialize() {
            base.Initialize();
            this.font = GameContext.GetCurrent().GetScreenManager().Font();
            this.backPrompt = Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.BtnBack), new ControllerState.Button[]
                {ControllerState.Button.MenuBack});
            this.music = GameContext.GetCurrent().GetContent().Load<Song>("Gameplay.ogg");
            MediaPlayer.Play(this.music);
            MediaPlayer.Volume = GameContext.GetCurrent().GetUserSession().GetEffectiveMusicVolume();
            this.PlayVideo();
        }
        public override void Unload() {
            DisposeVideo();
            MediaPlayer.Stop();
        }
        public override void LateUpdate(GameTime gameTime) {
            base.LateUpdate(gameTime);
        }
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            if (GameContext.GetCurrent().GetDebugModeFlag()) {
                // In debug mode any of these six buttons closes the screen and the back prompt is
                // hidden; otherwise only menu back closes it.
                if (this.Input.IsPressed(ControllerState.Button.ReplayResume, false, false) || this.Input.IsPressed(ControllerState.Button.ReplayHalt, false, false) || this.Input.IsPressed(ControllerState.Button.Dash, false, false) || this.Input.IsPressed(ControllerState.Button.Help, false, false) || this.Input.IsTriggered(ControllerState.Button.ReplayFaster, false) || this.Input.IsTriggered(ControllerState.Button.ReplaySlower, false))
                    ExitScreen();
            }
            else if (this.Input.IsPressed(ControllerState.Button.MenuBack, false, false))
                ExitScreen();
        }

        /// <summary>
        /// Returns 0 when the video had stopped and was started again, or 1 while it plays; either
        /// way, frame then holds the player's latest texture.
        /// </summary>
        private int AdvanceVideo() {
            if (this.player.State == MediaState.Stopped) {
                PlayVideo();
                this.frame = this.player.GetTexture();
                return 0;
            }
            this.frame = this.player.GetTexture();
            return 1;
        }

        private void PlayVideo() {
            this.player.Play((GameContext.GetCurrent().GetScreenManager() as AssetLibrary).LoadVideo(VideoFile));
        }

        private void DisposeVideo() {
            this.player.Dispose();
            this.frame = null;
        }

        public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime) {
            // Restarts the music whenever the video loops, so both begin together.
            if (AdvanceVideo() == 0)
                MediaPlayer.Play(this.music);
            // The render target is set before the frame check, so it changes even when nothing is
            // drawn.
            GameContext.GetCurrent().GetGraphicsDevice().SetRenderTarget(target);
            if (frame == null)
                return;
            int height = ((Texture2D) renderer.Batcher.OverlayTarget).Height;
            int width = ((Texture2D) renderer.Batcher.OverlayTarget).Width;
            // The frame is drawn opaque and stretched to the full overlay target size, whatever
            // the video's own aspect ratio.
            renderer.Batcher.GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            renderer.Batcher.GetSpriteBatch().Draw(frame, new Rectangle(0, 0, width, height), Color.White);
            // The prompt is placed at 99% of the width and 95% of the height, with a scale that
            // follows the target height: at 1080 pixels it is 0.36.
            if (IsActive() && !GameContext.GetCurrent().GetDebugModeFlag())
                renderer.Batcher.DrawRichText2D(this.backPrompt.Name(), this.backPrompt.GetShapesAt(gameTime), new Vector2(width * 0.99f, height * 0.95f), Vector2.Zero, this.font, 0.00033333333f * height, Color.White, Axis.Option2);
            renderer.Batcher.GetSpriteBatch().End();
            if (GameContext.GetCurrent().GetDebugModeFlag()) {
                // Alpha is FadeAlpha times the sine of elapsed milliseconds over 700, giving one
                // cycle about every 4.4 seconds.
                renderer.Batcher.BeginWorldSpace(this.MenuOffset, this.FadeAlpha * (float) Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 700.0));
                renderer.Batcher.DrawStringAligned("press any button to continue", new Vector2(1600f, 625f), Vector2.Zero, this.font, 0.8f,
                    Axis.Option2);
                renderer.Batcher.EndWorldSpace();
            }
        }
    }
}
