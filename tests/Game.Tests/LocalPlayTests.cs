using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Callbacks;
using Discord;
using Effects;
using Entities;
using GameEngine;
using Interop2;
using Layout;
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
	/// A local round as the lobby starts it: the world generation screen builds the mode's level
	/// from a seed with the keyboard player. The game opens one window per test run, so these
	/// steps go on from StartTests' main menu.
	/// </summary>
	internal static class LocalPlayTests
	{
		internal static void EndlessLevelIsBuiltFromTheSeed(GameApp game)
		{
			IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			Controller keyboard = controllers.First(c => c is KeyboardController);
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>> { PairFactory.Create<int, int, int, Controller>(0, 0, 0, keyboard) };
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			WorldGenerationScreen generation = new WorldGenerationScreen(false, new SaveCode(42u, GameMode.Endless, Contracts.Mode.Option0), players, null, false);
			GameContext.GetCurrent().GetRenderer().AddScreen(generation);
			FieldInfo sessionField = typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			Components.Mode level = null;
			for (int frame = 0; frame < 60 && level == null; frame++)
			{
				game.RunOneFrame();
				level = ((Scripting.GameSession)sessionField.GetValue(generation))?.FindEntity<Components.Mode>();
			}
			// The map generator thread is held, so the level's generation does not run on after the test.
			Rendering.MessagePump.Paused = true;
			// The screen has built the seed's Endless level into its session (GameApp.CreateScene).
			Assert.NotNull(level);
			Assert.Equal(GameMode.Endless, level.GetGameMode());
		}
	}
}
