using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Callbacks;
using Effects;
using Entities;
using GameEngine;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Game modes built from a seed by the world generation screen, as the lobby starts them, and
	/// run in the game's own frames to their play screen and their first rule. These steps go on
	/// in StartTests' window.
	/// </summary>
	internal static class ModeTests
	{
		internal static void ModesReachPlay(GameApp game)
		{
			TutorialStepsGoOnFromTheStart(game);
			EndlessLevelStaysInPlay(game);
			// The map generator thread is held, so no generation runs on after the test.
			Rendering.MessagePump.Paused = true;
		}

		/// <summary>
		/// The world generation screen with the keyboard player, run until its next screen is on.
		/// </summary>
		internal static Scripting.GameSession Generate(GameApp game, GameMode mode, System.Func<bool> inPlay)
		{
			IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>> { PairFactory.Create<int, int, int, Controller>(0, 0, 0, controllers.First(c => c is KeyboardController)) };
			// Earlier checks hold the map generator; this round's generation runs.
			Rendering.MessagePump.Paused = false;
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			WorldGenerationScreen generation = new WorldGenerationScreen(false, new SaveCode(42u, mode, Contracts.Mode.Option0), players, null, false);
			GameContext.GetCurrent().GetRenderer().AddScreen(generation);
			for (int frame = 0; frame < 600 && !inPlay(); frame++)
			{
				game.RunOneFrame();
			}
			Assert.True(inPlay());
			return (Scripting.GameSession)typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generation);
		}

		/// <summary>
		/// The tutorial's play screen finds its level in the session and starts the tutorial;
		/// 2.5 s on, the start step moves on to the first task (move the worker).
		/// </summary>
		private static void TutorialStepsGoOnFromTheStart(GameApp game)
		{
			Scripting.GameSession session = Generate(game, GameMode.Tutorial, () => GameContext.GetCurrent().GetRenderer().Find<PlayScreen>() != null);
			Assert.IsType<Components.TutorialLevel>(session.FindEntity<LevelBase>());
			TutorialController tutorial = session.FindEntity<TutorialController>();
			Assert.Equal(TutorialController.TutorialStep.Start, tutorial.CurrentStep);
			for (int frame = 0; frame < 3000 && tutorial.CurrentStep == TutorialController.TutorialStep.Start; frame++)
			{
				game.RunOneFrame();
			}
			Assert.Equal(TutorialController.TutorialStep.Move, tutorial.CurrentStep);
		}

		/// <summary>
		/// An endless round is played on GameplayScreen2, which watches the session's level for
		/// its finish: the level stays in the session, and the frames of play run on.
		/// </summary>
		private static void EndlessLevelStaysInPlay(GameApp game)
		{
			Scripting.GameSession session = Generate(game, GameMode.Endless, () => GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>() != null);
			for (int frame = 0; frame < 30; frame++)
			{
				game.RunOneFrame();
			}
			Components.Mode level = session.FindEntity<Components.Mode>();
			Assert.NotNull(level);
			Assert.False(level.Removed);
			Assert.False(level.HasFinished());
			Assert.NotNull(GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>());
		}
	}
}
