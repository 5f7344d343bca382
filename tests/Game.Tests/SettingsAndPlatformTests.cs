using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Entities;
using GameEngine;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class SettingsAndPlatformTests
	{
		private static readonly GameContext context = Start();

		// As Interop2.Startup does: FreeType under its Windows name, the game's storage (rooted in a
		// temp folder) and the platform service over the store platform and the chat presence; then
		// a headless game context with its user's services.
		private static GameContext Start()
		{
			Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName()));
			GameHost.UseFreeType();
			GameApp.FileStorage = new CloudStorage();
			CompositePresenceService platform = new CompositePresenceService();
			platform.AddHandler(new SteamPlatform(), true);
			platform.AddHandler(new DiscordPresenceService(), false);
			GameApp.Profiler = platform;
			GameContext game = GameContext.CreateGame(false);
			game.OnUserChange();
			return game;
		}

		[Fact]
		public void MusicVolumeSetInTheSettingsMenuIsReadBackFromSettingsFile()
		{
			context.MakeCurrent();
			SettingsMenu menu = new SettingsMenu(new KeyboardController());
			UiParser parser = (UiParser)typeof(SettingsMenu).GetField("parser", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
			var factories = (Dictionary<string, Func<List<string>, LayoutElement>>)typeof(UiParser).GetField("elementFactories", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(parser);
			NumberSlider slider = (NumberSlider)factories["AudioVolume"](new List<string> { "Music" });
			slider.ValueChanged(40);
			Assert.Equal(0.4f, context.GetUserSession().GetMusicVolume(), 3);
			SavedSettings restarted = new SavedSettings();
			Assert.True(restarted.Load());
			Assert.Equal(40, restarted.GetInt(SavedSettings.MusicVolume, 30));
		}

		/// <summary>
		/// In StartTests' window, after LocalPlayTests built the Endless level: the running game is
		/// saved as a save game under SaveGames/ and loaded back into the same world.
		/// </summary>
		public static void SaveGameIsLoadedBackIntoTheSameWorld(GameApp game)
		{
			FieldInfo sessionField = typeof(WorldGenerationScreen).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance);
			WorldGenerationScreen generation = GameContext.GetCurrent().GetRenderer().Find<WorldGenerationScreen>();
			Scripting.GameSession session = (Scripting.GameSession)sessionField.GetValue(generation);
			SaveManager saves = session.GetSystem<SaveManager>();
			// The generation runs on until the round's station (the scene's scoreboard) stands.
			Rendering.MessagePump.Paused = false;
			EndlessRougeScene scene = session.FindEntity<EndlessRougeScene>();
			for (int frame = 0; frame < 600 && scene != null && scene.GetScoreboard() == null; frame++)
			{
				game.RunOneFrame();
			}
			Rendering.MessagePump.Paused = true;
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, Protocols.GameSession.GetAll()[0].GetLocalId());
			session.Add(worker);
			Assert.True(saves.TrySaveCheckpoint(false));
			Assert.True(SaveManager.WriteSaveFile(SaveManager.GetScratchBuffer(), SaveManager.LastSaveSize, GameVersion.SaveGamesFolder() + "/round.sav"));
			int entities = System.Linq.Enumerable.Count(session.GetEntityManager().EnumerateOfType<Context>());
			LoadOptions loaded = saves.LoadFromFile(GameVersion.SaveGamesFolder() + "/round.sav");
			Assert.Equal(42u, loaded.Progress.GetSeed());
			Assert.Equal(entities, System.Linq.Enumerable.Count(session.GetEntityManager().EnumerateOfType<Context>()));
			Assert.NotNull(session.FindEntity<TrackMap>());
			// Offline the loaded level is this machine's to run (its frames drive the train and the
			// station's stands).
			Assert.True(session.FindEntity<LevelBase>().IsLocalAuthority);
			// The load leaves the workers asleep and without controllers; the loaded round's screen
			// hands the local player's controller on and wakes them.
			Assert.False(worker.IsAwake);
			GameplayScreen2 play = new GameplayScreen2(session, false);
			GameContext.GetCurrent().GetRenderer().AddScreen(play);
			GameContext.GetCurrent().GetRenderer().RemoveScreen(play);
			Assert.True(worker.IsAwake);
			Assert.NotNull(worker.GetAssignedController());
		}

		/// <summary>
		/// In StartTests' window, in the main menu with the joined keyboard player: the corner info
		/// button clears the screens and opens InfoScreen; closing it builds the menu world again
		/// with that player's worker (its controller stays taken, so joining could not bring it back).
		/// </summary>
		public static void InfoScreenClosedBringsTheMenuBackWithItsPlayer(GameApp game)
		{
			InfoScreen info = new InfoScreen();
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			GameContext.GetCurrent().GetRenderer().AddScreen(info);
			game.RunOneFrame();
			info.IsDone = true;
			for (int frame = 0; frame < 5; frame++)
			{
				game.RunOneFrame();
			}
			TrackMap map = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>().World().FindEntity<TrackMap>();
			Assert.Same(Protocols.GameSession.GetAll()[0].Controller, Assert.Single(map.GetUnits()).GetAssignedController());
		}

		[Fact]
		public void SettingsFileSkipsCommentsAndBadLinesAndSplitsAtTabOrSpace()
		{
			context.MakeCurrent();
			GameApp.FileStorage.WriteText("settings.txt", "# soundvolume 10\r\nsoundvolume 55\r\nbadline\r\npreferredonlineregion\teu west\r\n");
			SavedSettings settings = new SavedSettings();
			Assert.True(settings.Load());
			Assert.Equal(55, settings.GetInt(SavedSettings.SoundVolume, 50));
			Assert.Equal("eu west", settings.GetSetting(SavedSettings.PreferredOnlineRegion, ""));
			Assert.False(settings.HasSetting("badline"));
		}

		[Fact]
		public void KeyUnboundForTheRightHalfIsWrittenAndLoadedByTheNextKeyboard()
		{
			context.MakeCurrent();
			KeyboardController keyboard = new KeyboardController(KeyboardController.KeyboardSlot.Alternate);
			keyboard.BindAction(ControllerState.Button.Dash, true, null);
			Assert.True(GameApp.FileStorage.Exists("keyboardremapright.txt").Result);
			KeyboardController next = new KeyboardController(KeyboardController.KeyboardSlot.Alternate);
			Assert.Empty(next.GetButtonBindings(ControllerState.Button.Dash));
		}

		/// <summary>
		/// A menu-world text zone (the settings toggles, the menu buttons) takes a confirm held over
		/// several frames as one press; letting go and pressing again is the next one. A station's
		/// stand (IsPressed) fills for as long as a worker stands on it, confirm held or not.
		/// </summary>
		[Fact]
		public void ConfirmHeldInATextZoneCountsOnce()
		{
			context.MakeCurrent();
			KeyboardController keyboard = new KeyboardController();
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, keyboard, -1);
			Gameplay.Worker[] workers = { worker };
			Hint zone = new Hint();
			zone.SetPosition(worker.WorldPosition);
			MethodInfo setButtons = typeof(ControllerState).GetMethod("SetButtons", BindingFlags.NonPublic | BindingFlags.Instance);
			// The press that opened a screen is still held when that screen's zone at the same spot
			// first looks: it counts only after release (one Space went main menu -> network -> lobby).
			setButtons.Invoke(keyboard.GetState(), new object[] { ControllerState.Button.MenuAccept });
			Assert.Null(zone.FindPressed(workers));
			setButtons.Invoke(keyboard.GetState(), new object[] { ControllerState.Button.None });
			Assert.Null(zone.FindPressed(workers));
			setButtons.Invoke(keyboard.GetState(), new object[] { ControllerState.Button.MenuAccept });
			Assert.Same(worker, zone.FindPressed(workers));
			Assert.Null(zone.FindPressed(workers));
			setButtons.Invoke(keyboard.GetState(), new object[] { ControllerState.Button.None });
			Assert.True(zone.IsPressed(workers));
			Assert.Null(zone.FindPressed(workers));
			Assert.Same(worker, zone.FindReleased(workers));
			setButtons.Invoke(keyboard.GetState(), new object[] { ControllerState.Button.MenuAccept });
			Assert.Same(worker, zone.FindPressed(workers));
		}

		[Fact]
		public void ProgressSavedIsReadBackByTheNextStart()
		{
			context.MakeCurrent();
			ProgressSaveData progress = context.GetMenuController();
			progress.UpdateStatistic(ItemKind.Dynamite, 7);
			progress.SetStatistic(StatisticsType.CowsInSpace, 12.5f);
			progress.unlockedAchievements.Add(Kind.Option6);
			progress.SaveProgress();
			ProgressSaveData restarted = new ProgressSaveData();
			Assert.True(restarted.LoadProgress());
			Assert.Equal(12.5f, restarted.GetStatisticValue(StatisticsType.CowsInSpace));
			Assert.Contains(Kind.Option6, restarted.unlockedAchievements);
			Assert.Equal(7, restarted.intStatistics[(int)ItemKind.Dynamite]);
			GameApp.FileStorage.WriteText("SaveGames/progress.sav", "not a progress file");
			Assert.False(new ProgressSaveData().LoadProgress());
		}

		[Fact]
		public void AchievementRuleUnlocksOnTheStorePlatform()
		{
			context.MakeCurrent();
			new AchievementBehavior(AchievementID._13_00_BLAST_FISHING).Resize(new UpdateContext());
			F.SteamUserStats.A(AchievementID._13_00_BLAST_FISHING.ToString(), out bool achieved);
			Assert.True(achieved);
			Interop2.ISaveManager restarted = new Interop2.ISaveManager();
			restarted.n();
			Assert.Contains(AchievementID._13_00_BLAST_FISHING, restarted.N());
		}

		[Fact]
		public void TemplateValueForTheIndexedFirstPlaceholderIsPutInWhole()
		{
			context.MakeCurrent();
			LayoutElement label = (LayoutElement)typeof(UiParser).GetMethod("InstantiateTemplate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new UiParser(), new object[] { "[\"text\", \"%v0 %v1\"]", "v", new[] { "A", "B" } });
			Assert.Equal("A B", label.GetLabel());
		}

		[Fact]
		public void ReplacedSelectedChildOfASwitchGroupIsShownInItsPlace()
		{
			context.MakeCurrent();
			StackPanel first = new StackPanel();
			StackPanel replacement = new StackPanel();
			SwitchGroup group = new SwitchGroup(first, new StackPanel());
			Assert.True(group.ReplaceChild(first, replacement));
			Assert.Same(replacement, group.GetHorizontalSpace());
			Assert.Equal("0", group.GetLabel());
		}

		[Fact]
		public void ConsoleLinesTeleportRepeatAndDestroyInTheRunningSession()
		{
			context.MakeCurrent();
			Scripting.GameSession session = new Scripting.GameSession();
			SceneNode mover = new SceneNode(Switch.On);
			SceneNode target = new SceneNode(Switch.On);
			SceneNode doomed = new SceneNode(Switch.On);
			session.Add(mover);
			session.Add(target);
			session.Add(doomed);
			target.Position2 = new Vector3(3f, 4f, 0f);
			context.GetEntities().Add(session);
			GameApp.FileStorage.WriteText("cheat.txt", "\nCheats");
			DebugOverlay.CheatMenu.LoadCheats();
			TextWriter output = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(TextWriter.Synchronized(log));
			Console.SetIn(new StringReader("bogus 1\nlist SceneNode\nteleport " + mover.EntityId + " " + target.EntityId + "\nrepeat 2\ndestroy " + doomed.EntityId + "\n"));
			GameContext.StartConsoleThread();
			Assert.True(SpinWait.SpinUntil(() => mover.WorldPosition.X == 3f && mover.WorldPosition.Y == 4f, 5000));
			Console.SetOut(output);
			Assert.Contains("T List:", log.ToString());
			target.Position2 = new Vector3(-2f, 1f, 0f);
			Assert.True(SpinWait.SpinUntil(() => mover.WorldPosition.X == -2f && mover.WorldPosition.Y == 1f, 5000));
			Assert.True(SpinWait.SpinUntil(() => { session.GetEntityManager().Present(null, null); return session.FindEntity(doomed.EntityId) == null; }, 5000));
			context.GetEntities().Remove(session);
		}
	}
}
