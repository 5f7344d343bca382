using System;
using System.IO;
using c;
using Contracts;
using GameEngine;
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
			// As Interop2.Startup does: the font renderer imports FreeType under its Windows name.
			System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(typeof(GameContext).Assembly, (name, assembly, path) =>
				name == "freetype6.dll" ? System.Runtime.InteropServices.NativeLibrary.Load("libfreetype.so.6") : IntPtr.Zero);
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
			steam.SubmitScore(LeaderboardID.QuickRecord, new SpawnEntry(null, 0, 4200));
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
			presence.RunCallbacks();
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
	}
}
