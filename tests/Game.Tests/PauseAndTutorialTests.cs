using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Callbacks;
using Effects;
using Entities;
using GameEngine;
using Layout;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Protocols;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A local round's pause menu (resume, restart) and its end-of-round overlay; the tutorial as
	/// its start button starts it, played past its first steps with the keyboard and left through
	/// its pause menu. These go on in StartTests' window.
	/// </summary>
	internal static class PauseAndTutorialTests
	{
		internal static void PauseMenusAndTutorialWork(GameApp game)
		{
			MinedIronLiesOnItsRockToBeTaken();
			LocalRoundPausesRestartsAndEnds(game);
			TutorialGoesOnWithTheKeysAndIsSkipped(game);
			Rendering.MessagePump.Paused = true;
		}

		private static IRenderer Screens()
		{
			return GameContext.GetCurrent().GetRenderer();
		}

		/// <summary>
		/// Escape until the menu T is up (a press in a frame the screen skips is pressed again).
		/// </summary>
		private static void OpenMenu<T>(GameApp game) where T : IScreen
		{
			RunUntil(game, () =>
			{
				P5GameplayTests.HoldKeys(game, 1, Keys.Escape);
				return Screens().Find<T>();
			}, 10);
		}

		private static T RunUntil<T>(GameApp game, System.Func<T> found, int frames = 600) where T : class
		{
			T result = found();
			for (int frame = 0; frame < frames && result == null; frame++)
			{
				game.RunOneFrame();
				result = found();
			}
			Assert.True(result != null, "no " + typeof(T).Name + " but " + Screens().GetScreen());
			return result;
		}

		/// <summary>
		/// World generation as the lobby and the tutorial buttons start it, with the keyboard player.
		/// </summary>
		private static void Generate(bool withTutorial, GameMode mode)
		{
			IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>> { PairFactory.Create<int, int, int, Controller>(0, 0, 0, controllers.First(c => c is KeyboardController)) };
			// Earlier checks hold the map generator; this round's generation runs.
			Rendering.MessagePump.Paused = false;
			Screens().ClearScreens();
			Screens().AddScreen(new WorldGenerationScreen(withTutorial, new SaveCode(42u, mode, Contracts.Mode.Option0), players, null, false));
		}

		/// <summary>
		/// A pickaxe (Rock) in the worker's hands mines an iron rock until it breaks; the iron it
		/// leaves lies on the rock's cell, where the empty hands take it up.
		/// </summary>
		private static void MinedIronLiesOnItsRockToBeTaken()
		{
			Effects.Train train = new Effects.Train(0);
			TrackMap map = P5GameplayTests.PlainMap(train, out Scripting.GameSession session);
			Gameplay.ObjectProperty rock = new Gameplay.ObjectProperty(Contracts.Kind.Option1, false);
			map.PlaceNode(rock, 5, 5, false);
			Gameplay.Rock pickaxe = new Gameplay.Rock();
			map.PlaceNode(pickaxe, 5, 3, false);
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			session.Add(worker);
			Statistics.UpdateContext context = new Statistics.UpdateContext { Input = map };
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 5.5f, 0f);
			for (int hit = 1; hit <= 20 && !rock.IsDepleted; hit++)
			{
				context.Time = new Microsoft.Xna.Framework.GameTime(System.TimeSpan.FromSeconds(hit * 0.6), System.TimeSpan.FromSeconds(0.6));
				worker.UpdateSurfaceAction(context);
			}
			Assert.True(rock.IsDepleted);
			Assert.True(pickaxe.hasMined);
			Assert.True(worker.PlaceItem(map, new Microsoft.Xna.Framework.Vector3(6.5f, 5.5f, 0f)));
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			Assert.Equal(Game.Terrain.MaterialBlock.MaterialKind.Stone, ((Game.Terrain.MaterialBlock)worker.GetCarriedItem()).GetKind());
			session.Dispose();
		}

		/// <summary>
		/// The tutorial button's world generation (the tutorial flag, a code of no mode) builds the
		/// tutorial. Its sleeping worker walks off the start cell (Move) and dashes (Dash), each
		/// step's ready check taken with Enter; Escape opens the tutorial's pause menu, Enter
		/// resumes, Restart (down once) builds the tutorial again, and Skip (down twice) marks the
		/// tutorial played and opens the menu world again.
		/// </summary>
		private static void TutorialGoesOnWithTheKeysAndIsSkipped(GameApp game)
		{
			GameContext.GetCurrent().GetSettings().SetBool("tutorialPlayed", false);
			Generate(true, GameMode.None);
			PlayScreen play = RunUntil(game, () => Screens().Find<PlayScreen>());
			Scripting.GameSession session = (Scripting.GameSession)typeof(PlayScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(play);
			Assert.IsType<Components.TutorialLevel>(session.FindEntity<LevelBase>());
			TutorialController tutorial = session.FindEntity<TutorialController>();
			RunUntil(game, () => tutorial.CurrentStep == TutorialController.TutorialStep.Move ? Screens().Find<ReadyCheckScreen>() : null, 300);
			P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
			RunUntil(game, () => Screens().Find<ReadyCheckScreen>() == null ? play : null, 120);
			List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			down.Add(Keys.Right);
			RunUntil(game, () => tutorial.CurrentStep == TutorialController.TutorialStep.Dash ? play : null, 4000);
			down.Remove(Keys.Right);
			P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
			for (int frame = 0; frame < 200 && tutorial.CurrentStep == TutorialController.TutorialStep.Dash; frame++)
			{
				P5GameplayTests.HoldKeys(game, 2, Keys.LeftShift);
			}
			Assert.Equal(TutorialController.TutorialStep.MineWood, tutorial.CurrentStep);
			P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
			RunUntil(game, () => Screens().Find<ReadyCheckScreen>() == null ? play : null, 120);
			OpenMenu<PauseMenu>(game);
			P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
			RunUntil(game, () => Screens().Find<PauseMenu>() == null ? play : null, 120);
			OpenMenu<PauseMenu>(game);
			P5GameplayTests.HoldKeys(game, 1, Keys.Down);
			P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
			RunUntil(game, () => Screens().Find<PlayScreen>() != play ? Screens().Find<PlayScreen>() : null, 120);
			OpenMenu<PauseMenu>(game);
			P5GameplayTests.HoldKeys(game, 1, Keys.Down);
			P5GameplayTests.HoldKeys(game, 1, Keys.Down);
			P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
			RunUntil(game, () => Screens().Find<GameplayScreen>(), 120);
			Assert.True(GameContext.GetCurrent().GetSettings().GetBool("tutorialPlayed", false));
		}

		/// <summary>
		/// In a local round (the one the mode checks left in play) Escape opens the pause menu:
		/// Enter resumes, Restart (down twice) builds the round again; at the end of that one the
		/// overlay shows the end-of-round banner and the stats panel until Enter, then the menu world
		/// with the round's player.
		/// </summary>
		private static void LocalRoundPausesRestartsAndEnds(GameApp game)
		{
			if (Screens().Find<GameplayScreen2>() == null)
			{
				Generate(false, GameMode.Endless);
			}
			GameplayScreen2 play = RunUntil(game, () => Screens().Find<GameplayScreen2>());
			OpenMenu<PauseMenuScreen>(game);
			P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
			RunUntil(game, () => Screens().Find<PauseMenuScreen>() == null ? play : null, 120);
			OpenMenu<PauseMenuScreen>(game);
			P5GameplayTests.HoldKeys(game, 1, Keys.Down);
			P5GameplayTests.HoldKeys(game, 1, Keys.Down);
			Rendering.MessagePump.Paused = false;
			P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
			GameplayScreen2 again = RunUntil(game, () => Screens().Find<GameplayScreen2>() != play ? Screens().Find<GameplayScreen2>() : null);
			Scripting.GameSession session = (Scripting.GameSession)typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(again);
			Assert.Equal(GameMode.Endless, session.FindEntity<LevelBase>().GetGameMode());
			session.FindEntity<LevelBase>().SetIsFinished(true);
			// The round's introduction hints, if up, are accepted first.
			RunUntil(game, () =>
			{
				if (Screens().GetScreen() is TutorialHint)
				{
					P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
				}
				return Screens().Find<ResultScreen>();
			}, 120);
			Assert.NotNull(session.FindEntity<Screens.EndScene>());
			Assert.NotNull(session.FindEntity<Screens.StatsPanel>());
			RunUntil(game, () =>
			{
				P5GameplayTests.HoldKeys(game, 1, Keys.Enter);
				return Screens().Find<ResultScreen>() == null ? Screens().GetScreen() : null;
			}, 10);
			// The round's player is back in the menu world after it, to take its back button.
			RunUntil(game, () => Screens().Find<GameplayScreen>()?.World().FindEntity<TrackMap>()?.GetUnits().FirstOrDefault(), 60);
		}
	}
}
