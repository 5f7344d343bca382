using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Contracts;
using System.Collections.Generic;
using Profiles;
using Effects;
using Layout;
using Presentation;
using Protocols;
using Statistics;
using Xunit;
using System.Linq;
using System.Reflection;
using Callbacks;
using Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.Tests
{
	/// <summary>
	/// The game's web calls against the server stand-in (stubs/GameServer), run in this process on a
	/// free loopback port that GAME_SERVER_URL points ServerUrl() at.
	/// </summary>
	[Collection("Game")]
	public class ReplayAndServerTests
	{
		static readonly string Root = Path.Combine(Path.GetTempPath(), "p11-" + Guid.NewGuid().ToString("N"));

		static readonly string Url = StartServer();

		static string StartServer()
		{
			GameHost.UseFreeType();
			Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", Path.Combine(Root, "storage"));
			Environment.SetEnvironmentVariable("GAME_SERVER_DATA", Path.Combine(Root, "server"));
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			new Thread(() => GameServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
			string url = "http://127.0.0.1:" + port;
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
			for (int i = 0; i < 100 && new Discord.WebRequest(url + "/weeklySeed").ReadBody() == null; i++)
			{
				Thread.Sleep(50);
			}
			return url;
		}

		public ReplayAndServerTests()
		{
			Assert.Equal(Url, GameContext.ServerUrl());
			GameContext.CreateGame(false);
			GameApp.FileStorage = new CloudStorage();
			GameApp.Profiler = new SteamPlatform();
		}

		[Fact]
		public void WeeklySeedIsOneChallengePerWeekForTheLobby()
		{
			IStorage storage = GameApp.FileStorage;
			string week = storage.FetchWeeklySeed(0).Result;
			Assert.Equal(week, storage.FetchWeeklySeed(0).Result);
			Assert.NotEqual(week, storage.FetchWeeklySeed(1).Result);
			SaveCode challenge = SaveCode.FromCode(week);
			Assert.Equal(week, challenge.ToString());
			Assert.NotEqual(challenge.GetSeed(), SaveCode.FromCode(storage.FetchWeeklySeed(1).Result).GetSeed());
		}

		[Fact]
		public void UploadedReplayIsListedBackForTheReplayMenu()
		{
			IStorage storage = GameApp.FileStorage;
			byte[] replay = { 1, 2, 3, 4, 5 };
			storage.WriteBytes("Replays/round.replay", replay, 0, replay.Length);
			LoadOptions options = new LoadOptions { Progress = new SaveCode(77, GameEngine.GameMode.Quick, Mode.Option0), PlayersById = new Dictionary<string, Pair<string, List<int>>>() };
			Assert.True(storage.WriteResults("Replays/round.replay", options, true).Result);
			Assert.False(storage.Exists("Replays/round.replay.notsubmitted").Result);
			// Off the main thread the parser asks the server; each listed replay is an entry that opens it.
			UiParser parser = new UiParser();
			LayoutElement menu = null;
			Thread loader = new Thread(() => menu = parser.LoadUi("request:replays"));
			loader.Start();
			loader.Join();
			Assert.IsType<Components.ConfirmDialog>(Assert.Single(((Effects.StackPanel)menu).elements));
		}

		/// <summary>
		/// A worker made without a controller (a room player's, a loaded save's) and handed its
		/// player's controller later carries the platform user's names, so the round's replay
		/// recorder counts it as the replay's player.
		/// </summary>
		[Fact]
		public void WorkerGivenItsControllerLaterIsTheReplaysPlayer()
		{
			// The map generator thread is held, so the level's generation does not run on after the test.
			Rendering.MessagePump.Paused = true;
			Scripting.GameSession round = GameApp.CreateScene(new Scripting.GameSession(), GameEngine.GameMode.Quick, new Quad<int, int, int, Controller>[0], new SaveCode(7u, GameEngine.GameMode.Quick, Mode.Option0));
			ReplayRecorder recorder = new ReplayRecorder(new Scripting.EntityCreator());
			round.Add(recorder);
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			round.Add(worker);
			worker.SetAssignedController(new KeyboardController());
			round.Update(new GameTime());
			string path = recorder.SaveReplayAsync("End", false).Result;
			LoadOptions saved = new LoadOptions();
			using (Stream file = GameApp.FileStorage.OpenStream(path).Result)
			{
				saved.ReadFields(new BinaryReader(file));
			}
			Assert.Equal(GameApp.Profiler.GetUserName(-1), saved.PlayersById[GameApp.Profiler.GetPrefixedPartyId(-1)].First);
		}

		/// <summary>
		/// A recorder whose replay was saved before it was stopped is disposed with its round.
		/// </summary>
		[Fact]
		public void RecorderSavedBeforeItsStopIsDisposed()
		{
			Rendering.MessagePump.Paused = true;
			Scripting.GameSession round = GameApp.CreateScene(new Scripting.GameSession(), GameEngine.GameMode.Quick, new Quad<int, int, int, Controller>[0], new SaveCode(7u, GameEngine.GameMode.Quick, Mode.Option0));
			ReplayRecorder recorder = new ReplayRecorder(new Scripting.EntityCreator());
			round.Add(recorder);
			round.Update(new GameTime());
			Assert.StartsWith("Replays/", recorder.SaveReplayAsync("End", false).Result);
			recorder.Dispose();
		}

		/// <summary>
		/// A short round built from a seed with the keyboard player walking is recorded, saved under
		/// Replays/, and played back (fast-forwarded) by the replay screen to the round's end state,
		/// where its end menu opens. Runs in StartTests' window.
		/// </summary>
		public static void RecordedRoundPlaysBackToTheSameEndState(GameApp game)
		{
			IRenderer screens = GameContext.GetCurrent().GetRenderer();
			IEnumerable<Controller> controllers = (IEnumerable<Controller>)typeof(ControllerManager).GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameContext.GetCurrent().GetWorldState());
			List<Quad<int, int, int, Controller>> players = new List<Quad<int, int, int, Controller>> { PairFactory.Create<int, int, int, Controller>(0, 0, 0, controllers.First(c => c is KeyboardController)) };
			// A player who has seen the endless introduction gets no hints over the round.
			GameContext.GetCurrent().GetSettings().SetBool("EndlessIntroductionBeta", true);
			Rendering.MessagePump.Paused = false;
			screens.ClearScreens();
			WorldGenerationScreen generation = new WorldGenerationScreen(false, new SaveCode(7u, GameEngine.GameMode.Endless, Mode.Option0), players, null, false);
			screens.AddScreen(generation);
			for (int frame = 0; frame < 1200 && screens.Find<GameplayScreen2>() == null; frame++)
			{
				game.RunOneFrame();
			}
			Scripting.GameSession round = (Scripting.GameSession)typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generation);
			Assert.NotNull(screens.Find<GameplayScreen2>());
			// Two seconds of play with the right key held (the SDL window's key list).
			List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			keys.Add(Keys.D);
			for (int frame = 0; frame < 120; frame++)
			{
				game.RunOneFrame();
			}
			keys.Remove(Keys.D);
			game.RunOneFrame();
			ReplayRecorder recorder = round.GetSystem<ReplayRecorder>();
			recorder.Stop();
			Vector3 end = round.FindEntity<TrackMap>().GetUnits().Single().WorldPosition;
			string path = recorder.SaveReplayAsync("Quit", false).Result;
			Assert.StartsWith("Replays/", path);
			ReplayScreen replay = new ReplayScreen(path, 1f, null, null);
			screens.ClearScreens();
			screens.AddScreen(replay);
			game.RunOneFrame();
			replay.RunUntil(() => replay.GetReplay().IsFinished(), new GameTime());
			Assert.Equal(end, replay.GetWorld().FindEntity<TrackMap>().GetUnits().Single().WorldPosition);
			game.RunOneFrame();
			ReplayMenuScreen endMenu = screens.Find<ReplayMenuScreen>();
			Assert.NotNull(endMenu);
			// The ended replay asks for its end menu every frame; it stays the one menu.
			game.RunOneFrame();
			Assert.Same(endMenu, screens.Find<ReplayMenuScreen>());
			// Its first entry leads back to the menu world, which goes on running.
			P5GameplayTests.HoldKeys(game, 2, Keys.Enter);
			game.RunOneFrame();
			Assert.NotNull(screens.Find<GameplayScreen>());
		}
	}
}
