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
	}
}
