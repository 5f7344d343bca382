/*
 * Runs a pop-up pause menu for the tutorial. The constructor builds one Menu with resume, restart,
 * skip and quit entries, plus an audio group holding music and sound-effect volume sliders that
 * write straight to the user session. Each frame, Update and DrawContent pass on to that menu.
 * Resume only exits this screen. Restart and skip both reset the music multiplier, clear every
 * screen and push a WorldGenerationScreen that differs only in its first argument. Quit clears the
 * screens and picks a lobby from the "tutorialPlayed" setting.
 */
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Screens;
using Statistics;
using Support;
using System;

using Contracts;

namespace Entities
{
    public class PauseMenu : RenderPass
    {
        public PauseMenu()
        {
            this.IsPopup = true;
            // One-second transitions in both directions; DrawContent passes FadeAlpha to the
            // batcher and the menu, so the menu fades with the screen.
            this.TransitionOnTime = 1f;
            this.TransitionOffTime = 1f;
            // The menu is built here so that it exists before the first Update or DrawContent,
            // which both use it without a null check.
            this.BuildMenu();
        }

        private void BuildMenu()
        {
            // Resume is given to the Menu itself as well as to the first entry, so both paths end
            // in ExitScreen.
            this.menu = new Menu(Strings.GetText(Strings.Instance.Pause), new Action(this.Resume), null);
            this.menu.AddMenuItem(null, new MenuEntry(Strings.GetText(Strings.Instance.TutorialResume), new Action(this.Resume)));
            // The restart, skip and quit entries take a second text, their question string,
            // besides the label; the resume entry has only a label.
            this.menu.AddMenuItem(null, new MenuEntry(Strings.GetText(Strings.Instance.TutorialRestart), Strings.GetText(Strings.Instance.TutorialRestartQuestion), new Action(this.Restart)));
            this.menu.AddMenuItem(null, new MenuEntry(Strings.GetText(Strings.Instance.TutorialSkip), Strings.GetText(Strings.Instance.TutorialSkipQuestion), new Action(this.Skip)));
            this.menu.AddMenuItem(null, new MenuEntry(Strings.GetText(Strings.Instance.TutorialQuit), Strings.GetText(Strings.Instance.TutorialQuitQuestion), new Action(this.Quit)));
            // Adding an item with only a label returns a group handle, and the two sliders below
            // are added under it.
            var audioGroup = this.menu.AddMenuItem(null, Strings.GetText(Strings.Instance.Audio));
            ((SliderEntry)this.menu.AddMenuItem(audioGroup, new SliderEntry(Strings.GetText(Strings.Instance.MusicVolume), Strings.GetText(Strings.Instance.MusicVolumeDescription), GameContext.GetCurrent().GetUserSession().GetMusicVolume(), 0f, 1f, 0.05f, 2, delegate (float volume)
            {
                // The slider runs from 0 to 1 in 0.05 steps (twenty steps) and starts at the
                // session's current music volume. The constructor callback and the one handed to A
                // both write the value back through SetMusicVolume.
                GameContext.GetCurrent().GetUserSession().SetMusicVolume(volume);
            }))).A(delegate (float volume)
            {
                GameContext.GetCurrent().GetUserSession().SetMusicVolume(volume);
            });
            ((SliderEntry)this.menu.AddMenuItem(audioGroup, new SliderEntry(Strings.GetText(Strings.Instance.SoundVolume), Strings.GetText(Strings.Instance.SoundVolumeDescription), GameContext.GetCurrent().GetUserSession().GetEffectsVolume(), 0f, 1f, 0.05f, 2, delegate (float volume)
            {
                // Same layout for sound effects, read from GetEffectsVolume and written through
                // SetEffectsVolume.
                GameContext.GetCurrent().GetUserSession().SetEffectsVolume(volume);
            }))).A(delegate (float volume)
            {
                GameContext.GetCurrent().GetUserSession().SetEffectsVolume(volume);
            });
        }

        private void LeaveTutorial(bool restart)
        {
            // PlayScreen halves the music multiplier for three or four players, so it is put back
            // to 1 before leaving the tutorial.
            GameContext.GetCurrent().GetUserSession().SetMusicMultiplier(1f);
            // Clearing first removes this pop-up and the tutorial beneath it, so the new
            // WorldGenerationScreen is the only screen left.
            this.ScreenManager.ClearScreens();
            this.ScreenManager.AddScreen(new WorldGenerationScreen(restart, false, null));
        }

        public void Resume()
        {
            this.ExitScreen();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            this.menu.Update(gameTime);
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
        {
            _ = renderer.Batcher;
            // BeginWorldSpace must be paired with the EndWorldSpace below, and the menu is drawn
            // between the two calls.
            renderer.Batcher.BeginWorldSpace(this.MenuOffset, this.FadeAlpha);
            this.menu.Draw(renderer.Batcher, gameTime, this.FadeAlpha);
            renderer.Batcher.EndWorldSpace();
        }



        private void Restart()
        {
            this.LeaveTutorial(true);
        }

        private void Skip()
        {
            this.LeaveTutorial(false);
        }

        private void Quit()
        {
            GameContext.GetCurrent().GetUserSession().SetMusicMultiplier(1f);
            this.ScreenManager.ClearScreens();
            // A missing setting counts as false, which sends the player to TutorialLobbyScreen
            // with true. Once the setting is true, LobbyScreen is used with false, and the return
            // keeps both screens from being added.
            if (GameContext.GetCurrent().GetSettings().GetBool("tutorialPlayed", false))
            {
                this.ScreenManager.AddScreen(new GameplayScreen(new LobbyScreen(), false));
                return;
            }
            this.ScreenManager.AddScreen(new GameplayScreen(new TutorialLobbyScreen(), true));
        }

        private Menu menu;
    }
}
