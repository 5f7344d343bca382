/*
 * Builds a debug menu whose entries depend on flags read from the current GameContext, then
 * updates it every frame and draws it with the base screen's offset and fade. SetupContentPane
 * runs once, from the constructor, so the entries reflect the flags as they were at construction;
 * flags changed later do not add or remove entries. Entry actions do one of three things: change
 * global state (forced biome, music layer, cleared progress), replace the whole screen stack
 * (replay, quit), or leave this screen through the callback handed to Menu.
 */
using System;
using System.IO;
using Callbacks;
using Contracts;
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Statistics;
using Support;

namespace Entities
{
    public class DebugMenuScreen : RenderPass
    {
        /// <summary>
        /// Built once in SetupContentPane; Update and DrawContent use it without a null check, so
        /// it must exist before the first frame.
        /// </summary>
        private Menu menu;

        public DebugMenuScreen()
        {
            SetupContentPane();

            // Shown at once, without a fade-in.
            TransitionOnTime = 0f;
        }

        private void SetupContentPane()
        {
            // CallOnClick is handed to the Menu, so whenever the menu fires that callback this
            // screen exits.
            this.menu = new Menu("Unrailed! - Debug", new Action(this.CallOnClick), null);

            // The demo entry needs the debug-mode flag and the export entry below needs it off, so
            // at most one of the two is ever shown.
            if (GameContext.GetCurrent().GetDebugModeFlag())
            {
                menu.AddMenuItem(new MenuEntry(Strings.GetText(Strings.Instance.DemoGameplay), new Action(this.PlayReplay)));
            }

            menu.AddMenuItem(new MenuEntry(Strings.GetText(Strings.Instance.Replay), delegate ()
            {
            }));

            if (GameContext.GetCurrent().GetLobby().Enabled() && !GameContext.GetCurrent().GetDebugModeFlag())
            {
                // Shown only when the lobby is enabled and debug mode is off; selecting it flushes
                // GameApp.FileStorage.
                menu.AddMenuItem(null, new MenuEntry(Strings.GetText(Strings.Instance.ExportFiles), Strings.GetText(Strings.Instance.ExportFilesQuersion), delegate ()
                {
                    GameApp.FileStorage.Flush();
                }));
            }

            if (GameContext.GetCurrent().GetShowCursor())
            {
                menu.AddMenuItem(null, new MenuEntry("Clear Stats etc.", "This clears all stats and achievements (locally and on Steam!). Can't be undone, thus use with special care!", delegate ()
                {
                    // Three resets run in this order: menu-controller progress, recorded game
                    // events, then every stat held by the save manager.
                    GameContext.GetCurrent().GetMenuController().ResetProgress();
                    GameContext.GetCurrent().GetGameEvents().Clear();
                    GameContext.GetCurrent().GetSaveManager().ClearAllStats();
                }));
            }

            // Both the biome and music groups are gated on the vsync flag from GameContext, not on
            // debug mode.
            if (GameContext.GetCurrent().GetUseVsync())
            {
                // AddMenuItem with a null parent and a label returns a MenuGroup; later calls pass
                // that group as their first argument to list entries under it.
                MenuGroup BIOMESETTING = menu.AddMenuItem(null, "Biome Setting");
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("clear force setting", delegate ()
                {
                    // ForcedBiome is static on DifficultyExtensions, so a choice stays set for the
                    // rest of the process until another entry here overwrites it.
                    DifficultyExtensions.ForcedBiome = Kind.Option0;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force grass", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option1;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force desert", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option2;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force winter", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option3;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force underwater", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option6;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force lava", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option4;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force space", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option5;
                }));
                menu.AddMenuItem(BIOMESETTING, new MenuEntry("force mars", delegate ()
                {
                    DifficultyExtensions.ForcedBiome = Kind.Option7;
                }));

                MenuGroup MUSICDEBUG = menu.AddMenuItem(null, "Music Debug");
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Next Song", delegate ()
                {
                    // Calls PlayIngameMusic again on the current user session.
                    GameContext.GetCurrent().GetUserSession().PlayIngameMusic();
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Rain Layer", delegate ()
                {
                    // Each layer entry calls SetMusicState with a Binding value and 5.0f as its
                    // second argument.
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option3, 5.0f);
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Fog Layer", delegate ()
                {
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option2, 5.0f);
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Night Layer", delegate ()
                {
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option4, 5.0f);
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Snow Layer", delegate ()
                {
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option3, 5.0f);
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Earthquake Layer", delegate ()
                {
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option3, 5.0f);
                }));
                menu.AddMenuItem(MUSICDEBUG, new MenuEntry("Sound: Normal Layer", delegate ()
                {
                    GameContext.GetCurrent().GetUserSession().SetMusicState(Binding.Option1, 5.0f);
                }));
            }

            // Quit is added after every conditional group, so it is always the last entry.
            menu.AddMenuItem(new MenuEntry(Strings.GetText(Strings.Instance.Quit), new Action(this.QuitGame)));
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            menu.Update(time);
        }

        public override void DrawContent(RenderTarget2D target, BlueprintRenderer renderer, GameTime time)
        {
            OverlayRenderer batcher = renderer.Batcher;
            // MenuOffset and FadeAlpha come from the base screen, so the menu's position and
            // opacity follow its transition.
            batcher.BeginWorldSpace(MenuOffset, FadeAlpha);
            menu.Draw(batcher, time, FadeAlpha);
            batcher.EndWorldSpace();
        }

        private void CallOnClick()
        {
            // Goes through ExitScreen rather than ScreenManager.RemoveScreen, so the base class
            // handles leaving this screen.
            ExitScreen();
        }

        private void PlayReplay()
        {
            // The stream is opened before the stack is cleared and passed to ReplayScreen, which
            // holds it from then on; it is not disposed here.
            Stream stream = TitleContainer.OpenStream("Content/replays/replay1.xnb");
            ScreenManager.ClearScreens();
            ScreenManager.AddScreen(new ReplayScreen(stream, 1f, null, null));
        }

        private void QuitGame()
        {
            // Screens are cleared before the game is asked to exit.
            ScreenManager.ClearScreens();
            GameContext.GetCurrent().Game.Exit();
        }
    }
}
