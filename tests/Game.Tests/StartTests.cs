using System.Collections.Generic;
using System.Reflection;
using Callbacks;
using Discord;
using Entities;
using Interop2;
using Presentation;
using Profiles;
using Protocols;
using Screens;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The program's start, in a window under Xvfb: Program.Main's steps before Run, then the game's
	/// own frames through the six loading steps to the menu world's intro, and a joining keyboard
	/// player to the main menu. A step that throws fails the test.
	/// </summary>
	[Collection("Window")]
	public class StartTests
	{
		[Fact]
		public void StartReachesTheMainMenu()
		{
			GameHost.UseFreeType();
			GameHost.UseSdl();
			System.Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "start-" + System.Guid.NewGuid().ToString("N")));
			GameApp.FileStorage = new CloudStorage();
			CompositePresenceService platform = new CompositePresenceService();
			platform.AddHandler(new SteamPlatform(), true);
			platform.AddHandler(new DiscordPresenceService(), false);
			GameApp.Profiler = platform;
			GameApp.SetActiveScreen(new LoadBalancingClient(false, GameVersion.CrossPlatformVersion()));
			// As at the program's start, no context is current until the game builds its own.
			GameContext.SetCurrent(null);
			using (GameApp game = new GameApp())
			{
				GameModeBase mode = RunUntil(game, m => m is IntroScreen);
				Assert.IsType<IntroScreen>(mode);
				// A second of frames into the intro the window shows the menu world: more than a fifth
				// of the back buffer is brighter than 8 % grey, not the black each frame is cleared to.
				for (int frame = 0; frame < 60; frame++)
				{
					game.RunOneFrame();
				}
				Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[game.GraphicsDevice.PresentationParameters.BackBufferWidth * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
				game.GraphicsDevice.GetBackBufferData(pixels);
				int lit = System.Linq.Enumerable.Count(pixels, p => System.Math.Max(p.R, System.Math.Max(p.G, p.B)) > 20);
				Assert.True(lit * 5 > pixels.Length, lit + " of " + pixels.Length + " pixels lit");
				// What a key press of the keyboard player does: it joins the menu world.
				IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
				Controller keyboard = System.Linq.Enumerable.First(controllers, c => c is Layout.KeyboardController);
				mode.AddPlayer(keyboard, GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>().World().FindEntity<TrackMap>());
				mode = RunUntil(game, m => m is MainMenuScreen);
				Assert.IsType<MainMenuScreen>(mode);
				// The menu's labels ("Start game") are drawn with the game's font: its letters have pixels.
				Microsoft.Xna.Framework.Graphics.SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
				Microsoft.Xna.Framework.Rectangle letter = font.GetGlyphs()['S'].BoundsInTexture;
				Microsoft.Xna.Framework.Color[] glyph = new Microsoft.Xna.Framework.Color[letter.Width * letter.Height];
				font.Texture.GetData(0, letter, glyph, 0, glyph.Length);
				Assert.Contains(glyph, p => p.A > 128);
				// The menu's two columns stand apart: no two buttons on one spot, where a worker
				// would select both.
				List<Gameplay.BackActionButton> buttons = System.Linq.Enumerable.ToList(mode.GetChildren<Gameplay.BackActionButton>());
				Assert.Equal(buttons.Count, System.Linq.Enumerable.Count(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(buttons, b => b.WorldPosition))));
				ConsoleAndMenuTests.SettingsButtonOpensTheSettingsPanel(game);
				SettingsAndPlatformTests.InfoScreenClosedBringsTheMenuBackWithItsPlayer(game);
				// Online lobbies take the workers off the map (LobbyScreen.RemoveWorkers): a worker
				// removed leaves the map's units, or the lobby would destroy it every frame.
				TrackMap map = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>().World().FindEntity<TrackMap>();
				Gameplay.Worker worker = Assert.Single(map.GetUnits());
				worker.RemoveFromMap(map);
				game.RunOneFrame();
				Assert.DoesNotContain(worker, map.GetUnits());
				PlatformJobTests.PlatformJobsRunInTheMenuWorld(game);
				LocalPlayTests.EndlessLevelIsBuiltFromTheSeed(game);
				SettingsAndPlatformTests.SaveGameIsLoadedBackIntoTheSameWorld(game);
				P6WagonsTests.TrainAndWagonsRunOnLaidTrack(game);
				P3ProfilesTests.WorkerSentToTheEngineWalksTowardIt();
				StationTests.HelpRouteGoesOnFromTheTrackEnd(game);
				StationTests.TrackOnABridgeIsTheCellsTrack(game);
				StationTests.LobbyStandKeepsItsBox(game);
				BotModeTests.ModesReachTheirEnd(game);
				ModeEndTests.ModesReachTheirEnd(game);
				OnlineTests.JoinersSecondFullWorldUpdateTakesTheViewsCameraAgain(game);
				OnlineTests.HostsWorkerReachesAJoinerWithItsPlayersIds(game);
				OnlineTests.HostsLobbyReachesAJoinerAtItsPlace(game);
				OnlineTests.OnlineEndlessLevelReadsBackFromAFullUpdate(game);
				P5GameplayTests.WorkerWalksToTheLobby(game);
				P4LayoutTests.EndlessWorldIsGeneratedAndLaidOut(game);
				P4LayoutTests.StatsBarsStandAtTheirOwnScores();
				P4LayoutTests.SplitSectionsWallTilesRecordTheirOwnRows();
				P4LayoutTests.BuilderGrowsOnAPreviousGridWithoutATileMap();
				StationTests.NextSectionIsGenerated(game);
				StationTests.ContinuedRoundKeepsItsSections(game);
				ModeTests.ModesReachPlay(game);
				EndlessPlayTests.EndlessTrainStartsAfterItsStartTimer(game);
				EndlessPlayTests.ConsoleCameraStandsAtTheLevelPlusTheOverlayOffset(game);
				PauseAndTutorialTests.PauseMenusAndTutorialWork(game);
				ConsoleAndMenuTests.BackClosesAnEmptyListDialogOnly(game);
				QuickModeTests.QuickRoundsReachPlay(game);
				ReplayAndServerTests.RecordedRoundPlaysBackToTheSameEndState(game);
			}
		}

		private static GameModeBase RunUntil(GameApp game, System.Func<GameModeBase, bool> reached)
		{
			GameModeBase mode = null;
			for (int frame = 0; frame < 1200 && (mode == null || !reached(mode)); frame++)
			{
				game.RunOneFrame();
				// The menu world's screen, under any popup the menus open over it.
				GameplayScreen world = GameContext.GetCurrent()?.GetRenderer().Find<GameplayScreen>();
				mode = world?.World()?.FindEntity<GameModeBase>();
			}
			return mode;
		}
	}
}
