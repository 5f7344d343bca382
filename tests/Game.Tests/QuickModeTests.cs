using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Callbacks;
using Presentation;
using Screens;
using Effects;
using Entities;
using GameEngine;
using Layout;
using Profiles;
using Protocols;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class QuickItemListTests
	{
		/// <summary>
		/// A quick seed's item list (SaveCode.BuildItemList) names the train's wagons: the three
		/// starter wagons and one drawn extra, each a wagon kind the profile tracks. The lobby's seed
		/// picker draws seeds until IsModeAvailable: a fresh profile, which has the starter wagons
		/// and the first biome, must find some.
		/// </summary>
		[Fact]
		public void QuickSeedsNameBuildableWagonsAndAFreshProfileHasSome()
		{
			GameHost.UseFreeType();
			System.Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quick-" + System.Guid.NewGuid().ToString("N")));
			GameApp.FileStorage = new CloudStorage();
			GameContext.CreateWithGame(null, null, new Microsoft.Xna.Framework.Content.ContentManager(new Microsoft.Xna.Framework.GameServiceContainer(), "Content")).MakeCurrent();
			int available = 0;
			for (uint seed = 1; seed <= 64; seed++)
			{
				SaveCode code = new SaveCode(seed, GameMode.Quick, Contracts.Mode.Option0);
				code.BuildItemList(out Contracts.Kind biome, out List<ItemKind> items);
				Assert.Equal(4, items.Count);
				Assert.All(new[] { ItemKind.Crafting, ItemKind.Tank, ItemKind.Box }, kind => Assert.Contains(kind, items));
				Assert.All(items, kind => Assert.Contains(kind, ProgressSaveData.GetTrackedStatistics()));
				available += code.IsModeAvailable() ? 1 : 0;
			}
			Assert.InRange(available, 1, 63);
		}
	}

	/// <summary>
	/// Quick and quick versus rounds, each built from a seed the lobby would offer (SaveCode's
	/// IsModeAvailable on a fresh profile) by the world generation screen and played on the local
	/// game screen. These go on in StartTests' window.
	/// </summary>
	internal static class QuickModeTests
	{
		internal static void QuickRoundsReachPlay(GameApp game)
		{
			// A player who has seen their introductions gets no hints over the game.
			GameContext.GetCurrent().GetSettings().SetBool("quickIntroduction", true);
			GameContext.GetCurrent().GetSettings().SetBool("BotIntroduction", true);
			GameContext.GetCurrent().GetSettings().SetBool("PvPIntroduction", true);
			QuickTrainIsBuiltAndTheRoundEnds(game);
			VersusTrainsCreepAndNoTeamLeads(game);
			Rendering.MessagePump.Paused = true;
		}

		/// <summary>
		/// Quick: the train is built from the seed's item list (the engine, the crafting, tank and
		/// box wagons and one more) and crawls at the one-player speed until its track reaches the
		/// goal; no team has won yet. A finished round whose train is whole counts its score and
		/// ends on the result screen.
		/// </summary>
		private static void QuickTrainIsBuiltAndTheRoundEnds(GameApp game)
		{
			Components.QuickModeScreen level = (Components.QuickModeScreen)Play(game, GameMode.Quick);
			Train train = level.CreateEntity(Microsoft.Xna.Framework.Vector3.Zero, null);
			Assert.Equal(5, train.GetWagonList().Count);
			Assert.All(new[] { ItemKind.Locomotive, ItemKind.Crafting, ItemKind.Tank, ItemKind.Box }, kind => Assert.Contains(train.GetWagonList(), wagon => wagon.GetKind() == kind));
			Run(game, () => false, 5);
			Assert.Equal(0.05f, train.GetSpeedLimit(), 3);
			Assert.Equal(-1, level.GetTeamCount());
			Assert.False(level.HasFinished());
			Assert.True(level.EndTurn());
			level.SetIsFinished(true);
			Run(game, () => GameContext.GetCurrent().GetRenderer().Find<ResultScreen>() != null, 3000);
			Assert.NotNull(GameContext.GetCurrent().GetRenderer().Find<ResultScreen>());
		}

		/// <summary>
		/// Quick versus: each team's train (engine, tank, box and crafting wagons) creeps at the
		/// race speed until its own goal is reached; with neither goal reached no team leads and
		/// the race goes on. A wrecked train ends the race for the other team, on the result screen.
		/// </summary>
		private static void VersusTrainsCreepAndNoTeamLeads(GameApp game)
		{
			LevelBase level = Play(game, GameMode.QuickVS);
			Assert.IsType<Screens.QuickVersusScreen>(level);
			Run(game, () => false, 5);
			Assert.Equal(2, level.Map.Tracks.Count);
			Assert.All(level.Map.Tracks, train => Assert.Equal(0.065f, train.GetSpeedLimit(), 3));
			Assert.Equal(-1, level.GetTeamCount());
			Assert.False(level.HasFinished());
			// The second train wrecked ends the race: the first train's team (1) has won.
			foreach (Gameplay.WagonBase wagon in level.Map.Tracks[1].GetWagonList())
			{
				wagon.SetWrecked(true);
			}
			Assert.True(level.HasFinished());
			Assert.Equal(1, level.GetTeamCount());
			Run(game, () => GameContext.GetCurrent().GetRenderer().Find<ResultScreen>() != null, 3000);
			Assert.NotNull(GameContext.GetCurrent().GetRenderer().Find<ResultScreen>());
		}

		private static LevelBase Play(GameApp game, GameMode mode)
		{
			IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>> { PairFactory.Create<int, int, int, Controller>(0, 0, 0, controllers.First(c => c is KeyboardController)) };
			// As the lobby's seed picker at its default difficulty (Option1): the first seed whose biome and wagons a fresh profile has.
			uint seed = 1;
			while (!new SaveCode(seed, mode, Contracts.Mode.Option1).IsModeAvailable())
			{
				seed++;
			}
			Rendering.MessagePump.Paused = false;
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			WorldGenerationScreen generation = new WorldGenerationScreen(false, new SaveCode(seed, mode, Contracts.Mode.Option1), players, null, false);
			GameContext.GetCurrent().GetRenderer().AddScreen(generation);
			FieldInfo built = typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo played = typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			Run(game, () => GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>() is GameplayScreen2 play && played.GetValue(play) == built.GetValue(generation), 600);
			LevelBase level = ((Scripting.GameSession)built.GetValue(generation)).FindEntity<LevelBase>();
			Assert.NotNull(GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>());
			Assert.Equal(mode, level.GetGameMode());
			return level;
		}

		private static void Run(GameApp game, System.Func<bool> reached, int frames)
		{
			for (int frame = 0; frame < frames && !reached(); frame++)
			{
				game.RunOneFrame();
			}
		}
	}
}
