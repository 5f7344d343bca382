/*
 * Popup menu shown over a replay, either as a pause menu or as a game-over menu. The menu is built
 * in Initialize, so Update and DrawContent depend on Initialize having run first. Each entry's
 * handler does one of four things: closes this popup, restarts the replay through the ReplayScreen
 * passed in, saves a mesh snapshot of the session, or clears every screen and opens a new gameplay
 * screen.
 */
namespace Entities
{
	public class ReplayMenuScreen : Profiles.RenderPass
	{
		private Contracts.Menu menu;

		private Profiles.ReplayScreen replayScreen;

		private bool isPauseMenu;

		private Contracts.HighScoreTable highScores;

		private bool canQuitToLobby;

		private Callbacks.IController controller;

		private Scripting.GameSession session;

		public ReplayMenuScreen(Profiles.ReplayScreen replay, Contracts.HighScoreTable highScoreTable, Scripting.GameSession gameSession, bool isPause = true, bool showQuitToLobby = false, Callbacks.IController inputController = null)
		{
			session = gameSession;
			controller = inputController;
			IsPopup = true;
			replayScreen = replay;
			isPauseMenu = isPause;
			highScores = highScoreTable;
			canQuitToLobby = showQuitToLobby;
		}

		public override void Initialize()
		{
			base.Initialize();
			BuildMenu();
		}

		public override void Update(Microsoft.Xna.Framework.GameTime q)
		{
			base.Update(q);
			menu.Update(q);
		}

		public override void DrawContent(Microsoft.Xna.Framework.Graphics.RenderTarget2D q, Support.BlueprintRenderer r, Microsoft.Xna.Framework.GameTime s)
		{
			_ = r.Batcher;
			// Drawing is bracketed by BeginWorldSpace and EndWorldSpace, and the same FadeAlpha is
			// passed to the menu so it fades together with the screen.
			r.Batcher.BeginWorldSpace(MenuOffset, FadeAlpha);
			menu.Draw(r.Batcher, s, FadeAlpha);
			r.Batcher.EndWorldSpace();
		}

		private void BuildMenu()
		{
			// Only the pause variant passes OnResume to the menu constructor; the game-over title
			// is a fixed English string, not a looked-up text.
			if (isPauseMenu)
			{
				menu = new Contracts.Menu(Protocols.Strings.GetText(Protocols.Strings.Instance.Pause), OnResume);
			}
			else
			{
				menu = new Contracts.Menu("Game Over");
			}
			if (canQuitToLobby)
			{
				menu.AddMenuItem(new Effects.MenuEntry(Protocols.Strings.GetText(Protocols.Strings.Instance.QuitToLobby), OnQuitToLobby));
			}
			menu.AddMenuItem(new Effects.MenuEntry(Protocols.Strings.GetText(Protocols.Strings.Instance.QuitToMain), OnQuitToMain));
			menu.AddMenuItem(new Effects.MenuEntry(Protocols.Strings.GetText(Protocols.Strings.Instance.RestartReplay), OnRestartReplay));
			// The two extra entries are added when the lobby reports enabled or the cheat button
			// is triggered at build time. The check runs once in Initialize, so pressing the
			// button later adds nothing.
			if (Protocols.GameContext.GetCurrent().GetLobby().Enabled() || Protocols.GameContext.GetCurrent().GetWorldState().IsTriggered(Callbacks.ControllerState.Button.Cheat, false, (Callbacks.Controller)null))
			{
				menu.AddMenuItem(new Effects.MenuEntry("Mesh Shot", "Export Map mesh as .obj", OnMeshShot));
				// This entry shows the level's mode setting as its second text and has an empty
				// action, so choosing it does nothing.
				menu.AddMenuItem((Profiles.MenuGroup)null, new Effects.MenuEntry(Protocols.Strings.GetText(Protocols.Strings.Instance.ShowSeed), session.FindEntity<Effects.LevelBase>().GetModeSetting().ToString(), delegate
				{
				}));
			}
		}

		private void OnResume()
		{
			ExitScreen();
		}

		private void OnQuitToLobby()
		{
			// Both quit handlers clear the whole screen stack, replay included, before pushing the
			// new gameplay screen.
			ScreenManager.ClearScreens();
			ScreenManager.AddScreen(new Profiles.GameplayScreen(new global::Game.Terrain.SaveTaskScene(), false));
		}

		private void OnQuitToMain()
		{
			ScreenManager.ClearScreens();
			ScreenManager.AddScreen(new Profiles.GameplayScreen((GameModeBase)null, false));
		}

		private void OnRestartReplay()
		{
			// The popup closes first, and then ResetReplay rebuilds the replay's session in place.
			ExitScreen();
			replayScreen.ResetReplay();
		}

		private void OnMeshShot()
		{
			Statistics.GameApp.SaveMeshSnapshot(session);
		}
	}
}
