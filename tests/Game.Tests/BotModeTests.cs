using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Callbacks;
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
	/// <summary>
	/// Modes the lobby's pickers leave out or reach another way (bots only, king of the hill),
	/// each built from a seed by the world generation screen as the lobby starts it and played
	/// on the local game screen to its result. The game opens one window per test run, so these
	/// go on from StartTests.
	/// </summary>
	internal static class BotModeTests
	{
		internal static void ModesReachTheirEnd(GameApp game)
		{
			BotsOnlyIsPlayedByItsBotsToTheResult(game);
		}

		/// <summary>
		/// Bots only: no player joins; the level places its four bots, whose planners
		/// (WagonWorkPlanner) walk them to their tasks. The run ends at the result screen.
		/// </summary>
		private static void BotsOnlyIsPlayedByItsBotsToTheResult(GameApp game)
		{
			// The endless, bot and shop introductions were seen in an earlier round (their hints hold
			// the round until a player accepts them).
			GameContext.GetCurrent().GetSettings().SetBool("EndlessIntroductionBeta", true);
			GameContext.GetCurrent().GetSettings().SetBool("BotIntroduction", true);
			GameContext.GetCurrent().GetSettings().SetBool("ShopIntroduction", true);
			Play(game, GameMode.BotsOnly, false, out LevelBase level, out TrackMap map);
			List<Gameplay.Worker> bots = map.GetUnits().Where(worker => worker.stateMachine.IsActive()).ToList();
			Assert.Equal(4, bots.Count);
			List<Microsoft.Xna.Framework.Vector3> placed = bots.Select(bot => bot.Position2).ToList();
			// The planners take their first tasks within a few seconds of play, however many frames that is.
			for (int frame = 0; frame < 900 && !bots.Any(bot => (bot.Position2 - placed[bots.IndexOf(bot)]).Length() > 0.5f); frame++)
			{
				game.RunOneFrame();
			}
			Assert.Contains(bots, bot => (bot.Position2 - placed[bots.IndexOf(bot)]).Length() > 0.5f);
			// With no player to ping a line the bots take every job, not only the axe's: one walks to
			// the start's wood or stone and carries it to the wagons.
			for (int frame = 0; frame < 900 && !bots.Any(bot => bot.GetCarriedItem() is Game.Terrain.MaterialBlock); frame++)
			{
				game.RunOneFrame();
			}
			Assert.Contains(bots, bot => bot.GetCarriedItem() is Game.Terrain.MaterialBlock);
			// At a station the view turns to it (the level's scroll speed) and the bots' walks end
			// there: each stops where it stands instead of walking on in its last direction.
			GameContext.GetCurrent().GetViewManager().ZoomLevel = 60f;
			Run(game, 5);
			placed = bots.Select(bot => bot.Position2).ToList();
			Run(game, 60);
			Assert.All(bots, bot => Assert.InRange((bot.Position2 - placed[bots.IndexOf(bot)]).Length(), 0f, 0.5f));
			GameContext.GetCurrent().GetViewManager().ZoomLevel = 0f;
			// The round runs on to its station (the bot timer's help route lays the track) and turns
			// the view to it. The station's stands are stood on: the bots, which hold no confirm,
			// walk into the continue box, and the round leaves the station.
			Rendering.MessagePump.Paused = false;
			// The wait is in seconds: a machine that runs frames fast plays one update a frame.
			for (System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 120 && !level.CanContinue(); )
			{
				game.RunOneFrame();
			}
			Assert.True(level.CanContinue());
			// The next section is generated on the map worker's thread: the wait is in seconds, so a
			// machine that runs frames fast gives it the same time.
			for (System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 120 && level.CanContinue(); )
			{
				game.RunOneFrame();
			}
			Assert.False(level.CanContinue());
			Assert.Contains(bots, bot => ((Components.EndlessRougeScene)level).GetScoreboard().GetContinueButton().Contains(bot));
			Assert.False(level.HasFinished());
			level.SetIsFinished(true);
			Assert.NotNull(RunToResult(game));
		}

		/// <summary>
		/// The lobby's start: a world generation screen with the seed's save code and the keyboard
		/// player (none for bots only), run until its local game screen shows the built level.
		/// </summary>
		internal static GameplayScreen2 Play(GameApp game, GameMode mode, bool withPlayer, out LevelBase level, out TrackMap map, bool withHelperBot = false)
		{
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>>();
			if (withPlayer)
			{
				IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
				players.Add(PairFactory.Create<int, int, int, Controller>(0, 0, 0, controllers.First(c => c is KeyboardController)));
			}
			// The lobby's helper bot entry: the bot id, no peer, the default tool, no controller.
			if (withHelperBot)
			{
				players.Add(PairFactory.Create<int, int, int, Controller>(AssetLibrary.LevelCount, -1, GameSession.DefaultLocalId, null));
			}
			// Earlier checks hold the map generator; this round's generation runs.
			Rendering.MessagePump.Paused = false;
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			WorldGenerationScreen generation = new WorldGenerationScreen(false, new SaveCode(42u, mode, Contracts.Mode.Option0), players, null, false);
			GameContext.GetCurrent().GetRenderer().AddScreen(generation);
			FieldInfo built = typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo played = typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			GameplayScreen2 play = null;
			for (int frame = 0; frame < 3000 && play == null; frame++)
			{
				game.RunOneFrame();
				play = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>();
				if (play != null && played.GetValue(play) != built.GetValue(generation))
				{
					play = null;
				}
			}
			Assert.NotNull(play);
			Scripting.GameSession session = (Scripting.GameSession)played.GetValue(play);
			level = session.FindEntity<LevelBase>();
			map = session.FindEntity<TrackMap>();
			Assert.Equal(mode, level.GetGameMode());
			// The next section's map generation is held, so the checks run on the built start.
			Rendering.MessagePump.Paused = true;
			return play;
		}

		internal static void Run(GameApp game, int frames)
		{
			for (int frame = 0; frame < frames; frame++)
			{
				game.RunOneFrame();
			}
		}

		/// <summary>
		/// Frames until the result screen shows: the game's clock runs a frame's time per frame on an
		/// idle machine, and a wreck or the result's delay can take thousands.
		/// </summary>
		internal static ResultScreen RunToResult(GameApp game)
		{
			ResultScreen result = null;
			for (int frame = 0; frame < 3000 && result == null; frame++)
			{
				game.RunOneFrame();
				result = GameContext.GetCurrent().GetRenderer().Find<ResultScreen>();
			}
			Rendering.MessagePump.Paused = true;
			return result;
		}
	}
}
