using System.Collections.Generic;
using System.Linq;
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
	/// The main menu world from the program's start: its two columns of buttons (start, progress,
	/// settings; highscore, replays, achievements) stand apart, so a worker on one button selects
	/// that one alone.
	/// </summary>
	[Collection("Game")]
	public class SettingsLiveTests
	{
		[Fact]
		public void MainMenuButtonsDoNotOverlap()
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
				mode.AddPlayer(controllers.First(c => c is Layout.KeyboardController), GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>().World().FindEntity<TrackMap>());
				mode = RunUntil(game, m => m is MainMenuScreen);
				List<BackActionButton> buttons = mode.GetChildren<BackActionButton>().ToList();
				Assert.True(buttons.Count > 3);
				Assert.Equal(buttons.Count, buttons.Select(b => b.WorldPosition).Distinct().Count());
			}
		}

		private static GameModeBase RunUntil(GameApp game, System.Func<GameModeBase, bool> reached)
		{
			GameModeBase mode = null;
			for (int frame = 0; frame < 1200 && (mode == null || !reached(mode)); frame++)
			{
				game.RunOneFrame();
				GameplayScreen world = GameContext.GetCurrent()?.GetRenderer().Find<GameplayScreen>();
				mode = world?.World()?.FindEntity<GameModeBase>();
			}
			return mode;
		}
	}
}
