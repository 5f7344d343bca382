using System.Collections.Generic;
using System.Reflection;
using Callbacks;
using Discord;
using Entities;
using Gameplay;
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
	/// Online play: entering an online lobby takes every worker off the map (LobbyScreen.RemoveWorkers)
	/// so the room's players can be spawned afresh; a worker left in the map's unit list is never
	/// matched to a room player and the lobby destroys it again every frame.
	/// </summary>
	[Collection("Game")]
	public class P2OnlineTests
	{
		[Fact]
		public void WorkerRemovedFromTheMapLeavesItsUnits()
		{
			GameHost.UseFreeType();
			GameHost.UseSdl();
			GameApp.FileStorage = new CloudStorage();
			CompositePresenceService platform = new CompositePresenceService();
			platform.AddHandler(new SteamPlatform(), true);
			platform.AddHandler(new DiscordPresenceService(), false);
			GameApp.Profiler = platform;
			GameApp.SetActiveScreen(new LoadBalancingClient(false, GameVersion.CrossPlatformVersion()));
			using (GameApp game = new GameApp())
			{
				GameModeBase mode = RunUntil(game, m => m is IntroScreen);
				IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
				Controller keyboard = System.Linq.Enumerable.First(controllers, c => c is Layout.KeyboardController);
				TrackMap map = ((GameplayScreen)GameContext.GetCurrent().GetRenderer().GetScreen()).World().FindEntity<TrackMap>();
				mode.AddPlayer(keyboard, map);
				RunUntil(game, m => m is MainMenuScreen);
				Worker worker = Assert.Single(map.GetUnits());
				worker.RemoveFromMap(map);
				game.RunOneFrame();
				Assert.DoesNotContain(worker, map.GetUnits());
			}
		}

		private static GameModeBase RunUntil(GameApp game, System.Func<GameModeBase, bool> reached)
		{
			GameModeBase mode = null;
			for (int frame = 0; frame < 1200 && (mode == null || !reached(mode)); frame++)
			{
				game.RunOneFrame();
				GameplayScreen world = GameContext.GetCurrent()?.GetRenderer().GetScreen() as GameplayScreen;
				mode = world?.World()?.FindEntity<GameModeBase>();
			}
			return mode;
		}
	}
}
