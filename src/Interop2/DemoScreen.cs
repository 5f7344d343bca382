/*
 * Popup shown at the end of the demo that draws a banner, a thank-you title, a wrapped message and
 * a two-button prompt in fractional screen units. The constructor picks per-language text scales,
 * and Initialize loads the banner for the current resolution, the font and the prompt. Update
 * closes this screen and the one beneath it on menu back, and on menu accept it acts according to
 * GameApp.AllowPause. Unload asks the renderer and view manager to refresh.
 */
namespace Interop2 {
    using Protocols;
    using Statistics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Support;
    using Contracts;
    using Discord;
    using Callbacks;

    public class DemoScreen : IScreen {
        private IScreen previousScreen;
        private Entry banner;
        private SpriteFont font;
        private ShapeTimeline prompt;
        /// <summary>
        /// These are the default title and message scales; the constructor lowers one or both for
        /// some languages, and unlisted languages keep these values.
        /// </summary>
        private float titleScale = 0.00045833332f;
        private float messageScale = 0.00035416667f;
        /// <summary>
        /// Added to the Y of both the title and the message, so the two move together.
        /// </summary>
        private float verticalOffset = 0.05f;
        public DemoScreen(IScreen previous) {
            IsPopup = true;
            this.previousScreen = previous;
            // Spanish and SpanishLat share one case. Russian, Brazilian Portuguese, Turkish,
            // Italian and Polish also change the title scale, while German, French and Spanish
            // change only the message scale.
            switch (Strings.GetCurrentLanguage()) {
                case Strings.LanguageID.German:
                    this.messageScale = 0.00027083332f;
                    break;
                case Strings.LanguageID.French:
                    this.messageScale = 0.00029583334f;
                    break;
                case Strings.LanguageID.Russian:
                    this.titleScale = 0.000375f;
                    this.messageScale = 0.00027083332f;
                    break;
                case Strings.LanguageID.BrazilianPortuguese:
                    this.titleScale = 0.000375f;
                    this.messageScale = 0.00032083332f;
                    break;
                case Strings.LanguageID.Turkish:
                    this.titleScale = 0.000325f;
                    this.messageScale = 0.00030416666f;
                    break;
                case Strings.LanguageID.Italian:
                    this.titleScale = 0.00041666668f;
                    this.messageScale = 0.00032083332f;
                    break;
                case Strings.LanguageID.Polish:
                    this.titleScale = 0.00036666667f;
                    this.messageScale = 0.0003375f;
                    break;
                case Strings.LanguageID.Spanish:
                case Strings.LanguageID.SpanishLat:
                    this.messageScale = 0.00030416666f;
                    break;
            }
        }
        public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime) {
            renderer.Batcher.DrawOverlayTarget(null, null);
            // A scale of one over the banner's pixel height draws it one unit tall, matching the
            // fractional coordinates used for the text below.
            renderer.Batcher.DrawSprite(this.banner, Vector2.Zero, 1f / this.banner.GetHeight(), Color.White, 1f, (Flags2)10);
            renderer.Batcher.DrawStringAligned(Strings.GetText(Strings.Instance.ThankYouForPlayingTheDemo), new Vector2(0.34f, 0.11f + this.verticalOffset), Vector2.Zero, this.font, this.titleScale, Axis.Option0);
            Strings.Instance message = Strings.Instance.DemoMessage;
            renderer.Batcher.DrawWrappedText(Strings.GetText(message), new Vector2(0.34f, 0.2f + this.verticalOffset), Vector2.Zero, new Vector2(0.75f, 0.5f), this.font, this.messageScale, Color.White, Axis.Option0);
            renderer.Batcher.DrawRichText2D(this.prompt.Name(), this.prompt.GetShapesAt(gameTime), new Vector2(1.09f, 0.54f), Vector2.Zero, this.font, 0.00033333333f, Color.White, Axis.Option2);
            renderer.Batcher.EndBatch();
        }
        public override void Initialize() {
            GameContext.GetCurrent().GetRenderer().PendingFrames = 0;
            // Only a fullscreen width of exactly 1280 selects the 720p banner; every other width,
            // larger or smaller, uses the 1080p asset.
            if (GameApp.FullscreenResolution.X == 1280)
                this.banner = GameContext.GetCurrent().GetScreenManager().LoadSettings("Demo/DemoBanner_720p");
            else
                this.banner = GameContext.GetCurrent().GetScreenManager().LoadSettings("Demo/DemoBanner_1080p");
            this.font = GameContext.GetCurrent().GetScreenManager().Font();
            // Both prompts show MenuAccept and MenuBack; only the accept label changes with
            // AllowPause, in line with the two accept actions in Update.
            if (GameApp.AllowPause)
                this.prompt = Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.ButtonSteam) + " " + Strings.GetText(Strings.Instance.BtnBack), new ControllerState.Button[]
                    {ControllerState.Button.MenuAccept, ControllerState.Button.MenuBack});
            else
                this.prompt = Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.BtnSeeMore) + " " + Strings.GetText(Strings.Instance.BtnBack), new ControllerState.Button[]
                    {ControllerState.Button.MenuAccept, ControllerState.Button.MenuBack});
            base.Initialize();
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            // Back is checked first, so if both buttons register in the same frame, this screen
            // and previousScreen close and accept is ignored.
            if (GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.MenuBack, false, false)) {
                ExitScreen();
                this.previousScreen.ExitScreen();
            }
            else {
                if (!GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.MenuAccept, false, false))
                    return;
                // With AllowPause set, accept opens a URL through FileStorage and leaves the popup
                // open; otherwise accept closes only this popup and keeps the previous screen.
                if (GameApp.AllowPause)
                    GameApp.FileStorage.OpenUrl("steam://purchase/STEAM_APP_ID");
                else
                    ExitScreen();
            }
        }

        public override void Unload() {
            base.Unload();
            // Runs after base.Unload, so the renderer and view settings refresh once this screen's
            // own resources are released.
            GameContext.GetCurrent().GetRenderer().OnResize();
            GameContext.GetCurrent().GetViewManager().ResetSettings();
        }
    }
}
