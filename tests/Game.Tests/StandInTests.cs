using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Callbacks;
using c;
using Contracts;
using Core;
using GameEngine;
using Interop2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Presentation;
using Profiles;
using Protocols;
using Statistics;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class StandInTests
	{
		static StandInTests()
		{
			GameHost.UseFreeType();
		}

		private static GameContext StartContext()
		{
			Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")));
			GameApp.FileStorage = new CloudStorage();
			GameContext context = GameContext.CreateWithGame(null, null, new ContentManager(new GameServiceContainer(), "Content"));
			// The first start-up step's translations (AssetLibrary.Pause; its fonts need a device).
			Strings.LoadTranslations(((AssetLibrary)context.GetScreenManager()).LoadLocalizationTable());
			return context;
		}

		[Fact]
		public void SoundManagerPlaysACueSetsBusVolumesFromSettingsAndStopsAll()
		{
			GameContext context = StartContext();
			context.GetSettings().SetInt("musicvolume", 40);
			context.GetSettings().SetInt("soundvolume", 80);
			((AssetLibrary)context.GetScreenManager()).SetLevel(4);
			AudioManager audio = context.GetScreenManager().Screen();
			float volume;
			audio.GetBus(AudioManager.BusEnum.Music).GetVolume(out volume);
			Assert.Equal(0.4f, volume);
			audio.GetBus(AudioManager.BusEnum.Effects).GetVolume(out volume);
			Assert.Equal(0.8f, volume);

			SoundManager sound = context.GetUserSession();
			sound.PlayMusic("music_ingame");
			Assert.True(sound.IsMusicTrack("music_ingame"));
			Assert.NotNull(sound.PlaySoundByName("sfx_UI_confirm", null, Kind.Option0, "ui"));
			Assert.True(sound.IsSoundPlaying("ui"));
			sound.StopAllSounds();
			Assert.False(sound.IsSoundPlaying("ui"));
			Assert.False(sound.IsMusicPlaying());
		}

		[Fact]
		public void SteamPlatformReadsBackUnlocksRanksScoresAndKeepsTheSupporterPackUnowned()
		{
			GameContext context = StartContext();
			SteamPlatform steam = new SteamPlatform();
			Assert.False(GameContext.GetUseDebugCamera());
			Assert.DoesNotContain(21, AssetLibrary.GetAvailableIds());

			steam.MarkUpdatePending();
			Assert.True(steam.TryUnlockAchievement(AchievementID._01_01_DISTANCE_200_EASY));
			steam.SubmitScore(LeaderboardID.QuickRecord, new SpawnEntry(null, 4200));
			steam.Poll();
			steam.Poll();
			Assert.Contains(AchievementID._01_01_DISTANCE_200_EASY, context.GetSaveManager().N());
			int score, rank;
			Assert.True(F.SteamUserStats.GetLocalEntry("QuickRecord", out score, out rank));
			Assert.Equal(4200, score);
			Assert.Equal(1, rank);
		}

		[Fact]
		public void PresenceUpdateReachesTheChatServiceOnlyWhenSomethingChanged()
		{
			StartContext();
			DiscordPresenceService presence = new DiscordPresenceService();
			presence.StartSession();
			presence.MarkUpdatePending();
			presence.Poll();
			Assert.Equal(ChatService.Core.Current.UserName, presence.GetUserName(0));

			Layout.SaveCode code = new Layout.SaveCode();
			presence.UpdatePresence(WagonKind.LobbyPrivate, 2, code, 0, "abcd");
			ChatService.Activity published = ChatService.Core.Current.Activity;
			Assert.Equal(Strings.GetTextInLanguage(Strings.Instance.LobbyPrivate, Strings.LanguageID.English), published.State);
			Assert.Equal("abcd", published.JoinSecret);
			Assert.Equal(2, published.PartySize);
			Assert.Equal(4, published.PartyMax);
			ChatService.Core.Current.ClearActivity(null);
			presence.UpdatePresence(WagonKind.LobbyPrivate, 2, code, 0, "abcd");
			Assert.Null(ChatService.Core.Current.Activity);
			presence.UpdatePresence(WagonKind.LobbyPrivate, 3, code, 0, "abcd");
			Assert.Equal(3, ChatService.Core.Current.Activity.PartySize);
			presence.Shutdown();
		}

		private static readonly string RoomsServer = FreeLoopbackAddress();

		private static string FreeLoopbackAddress()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return "127.0.0.1:" + port;
		}

		/// <summary>
		/// A LoadBalancingClient connected to the region's master server. The game's client takes the
		/// process-wide transport (one player a process), so each client here is given a transport
		/// of its own, as a separate process would have; the first one hosts the rooms server.
		/// </summary>
		private static LoadBalancingClient OnlineClient()
		{
			Environment.SetEnvironmentVariable("GAME_ROOMS_SERVER", RoomsServer);
			LoadBalancingClient client = new LoadBalancingClient(false, "test");
			PhotonPeerTransport own = new PhotonPeerTransport();
			own.Setup("test-app", "test");
			PhotonPeerTransport.Default.MessageReceived -= client.HandleIncomingMessage;
			PhotonPeerTransport.Default.RegionListReceived -= client.SetRegionList;
			typeof(LoadBalancingClient).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, own);
			own.MessageReceived += client.HandleIncomingMessage;
			own.RegionListReceived += client.SetRegionList;
			Assert.True(client.ConnectAsync("eu", true).Result);
			Until(() => client.GetPacketKind() == PacketKind.Hello, client);
			return client;
		}

		private static void Until(Func<bool> done, params LoadBalancingClient[] clients)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				foreach (LoadBalancingClient client in clients)
					client.Flush();
				Thread.Sleep(2);
			}
		}

		[Fact]
		public void TwoClientsMeetInAPrivateRoomExchangeAnEntityUpdateAndSeeALeave()
		{
			StartContext();
			GameApp.Profiler = new SteamPlatform();
			LoadBalancingClient host = OnlineClient();
			LoadBalancingClient guest = OnlineClient();
			Assert.True(host.CreatePrivateRoom("k2m9", 1));
			Until(() => host.GetPacketKind() == PacketKind.Ping && host.CreateView() != null, host);
			// The code the host is shown: the room's key and its region's letter.
			Assert.Equal("k2m94", host.CreateView().Address + host.GetRegionCode());
			guest.JoinPrivateRoom("k2m9");
			Until(() => guest.GetPacketKind() == PacketKind.Ping && host.GetMatches().Count == 2, host, guest);
			int guestActor = guest.GetPriority();

			// A full world update is larger than one packet: it goes out in chunks and is put together again.
			byte[] update = new byte[250000];
			new Random(5).NextBytes(update);
			List<byte[]> received = new List<byte[]>();
			guest.SetTarget((kind, sender, data, length) => received.Add(data));
			host.SendChunkTagged(40, update, 0, update.Length, true, guestActor);
			Until(() => received.Count == 1, host, guest);
			Assert.Equal(update, received[0]);

			int left = -1;
			host.SetState(actor => left = actor);
			guest.LeaveRoom();
			Until(() => left == guestActor && host.GetMatches().Count == 1, host, guest);
			host.Pause();
		}

		[Fact]
		public void RandomJoinTakesOnlyARoomOfTheJoinersCrossplayMode()
		{
			StartContext();
			GameApp.Profiler = new SteamPlatform();
			LoadBalancingClient host = OnlineClient();
			LoadBalancingClient guest = OnlineClient();
			GameApp.CrossEnabled = true;
			try
			{
				Assert.True(host.CreatePublicRoom(1));
				Until(() => host.CreateView() != null, host);
				// A public room is open to random joins as created (its lobby reads the choice back).
				ServerEntry room = host.CreateView();
				Assert.True(room.IsVisible);

				GameApp.CrossEnabled = false;
				Assert.True(guest.JoinRandomRoom(1));
				Until(() => guest.GetLastErrorCode() == 32760, guest);
				GameApp.CrossEnabled = true;
				Assert.True(guest.JoinRandomRoom(1));
				Until(() => guest.GetPacketKind() == PacketKind.Ping && host.GetMatches().Count == 2, host, guest);
				Assert.Equal(room.ServerName, guest.CreateView()?.ServerName ?? host.CreateView().ServerName);
			}
			finally
			{
				GameApp.CrossEnabled = false;
				guest.Restart();
				host.Pause();
			}
		}

		[Fact]
		public void BackFromAnOnlineLobbyLeavesTheClientAbleToConnectAgain()
		{
			StartContext();
			GameApp.Profiler = new SteamPlatform();
			LoadBalancingClient client = OnlineClient();
			IController before = GameApp.GetActiveScreen();
			GameApp.SetActiveScreen(client);
			try
			{
				// The lobby's Back button pressed while connected.
				typeof(Gameplay.BackScreen).GetMethod("OnBack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Gameplay.BackScreen(), new object[] { null, null });
				// The online screen opens again (auto region), then a random match connects.
				client.Configure(false).Exists("");
				Assert.True(client.ConnectAsync(null, false).Result);
				Until(() => client.GetPacketKind() == PacketKind.Hello, client);
			}
			finally
			{
				GameApp.SetActiveScreen(before);
				client.Pause();
			}
		}

		/// <summary>
		/// A joiner standing on the versus lobby's second stand (StandArea: SetTeam(1)) reaches the
		/// host's player list with that team, which the host's round start reads to make the teams.
		/// </summary>
		[Fact]
		public void AJoinersStandTeamReachesTheHostsPlayerList()
		{
			StartContext();
			GameApp.Profiler = new SteamPlatform();
			LoadBalancingClient host = OnlineClient();
			LoadBalancingClient guest = OnlineClient();
			IController before = GameApp.GetActiveScreen();
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, new Layout.KeyboardController(), -1);
			try
			{
				Assert.True(host.CreatePrivateRoom("t3am", 1));
				Until(() => host.GetPacketKind() == PacketKind.Ping, host);
				guest.JoinPrivateRoom("t3am");
				Until(() => guest.GetPacketKind() == PacketKind.Ping && host.GetMatches().Count == 2, host, guest);
				GameApp.SetActiveScreen(guest);
				Protocols.GameSession.AssignWorker(worker);
				worker.FindCurrentWorkSite().SetTeam(1);
				Until(() => System.Linq.Enumerable.Any(host.GetPlayers(), player => !player.IsLocal && player.Team == 1), host, guest);
			}
			finally
			{
				Protocols.GameSession.A(worker);
				GameApp.SetActiveScreen(before);
				guest.Restart();
				host.Pause();
			}
		}

		[Fact]
		public void JoiningByCodeAnswersAMissingRoomAndAFullRoomWithTheirCodes()
		{
			StartContext();
			GameApp.Profiler = new SteamPlatform();
			LoadBalancingClient host = OnlineClient();
			LoadBalancingClient guest = OnlineClient();
			guest.JoinPrivateRoom("zzzz");
			Until(() => guest.GetLastErrorCode() == 32758, guest);
			// Four players on the host's machine fill the room.
			Assert.True(host.CreatePrivateRoom("f4ll", 4));
			Until(() => host.GetPacketKind() == PacketKind.Ping, host);
			guest.JoinPrivateRoom("f4ll");
			Until(() => guest.GetLastErrorCode() == 32765, host, guest);
			Assert.Equal(PacketKind.Hello, guest.GetPacketKind());
			guest.Restart();
			host.Pause();
		}
	}
}
