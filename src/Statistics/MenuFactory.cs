using System;
using System.Collections.Generic;
using Callbacks;
using Entities;
using GameEngine;
using Profiles;
using Protocols;
using Support;

namespace Statistics
{
	/// <summary>
	/// Opens the game's menus on the overlay screen stack: the pause menus, the replay menus,
	/// the achievement list and the news and privacy dialogs.
	/// </summary>
	public static class MenuFactory
	{
		/// <summary>
		/// The pad layout ControllerManager reports (through the storage's Batch) once the pads
		/// are settled: how many pads play, and whether no world view was up. This platform has no
		/// pad dialog of its own, so the layout is only kept.
		/// </summary>
		public static void ReportControllerLayout(int count, bool withoutView)
		{
			ReportedControllers = count;
			ReportedWithoutView = withoutView;
		}

		public static int ReportedControllers;

		public static bool ReportedWithoutView;

		/// <summary>
		/// The tutorial's pause menu.
		/// </summary>
		public static void OpenPauseMenu(Controller controller)
		{
			GameContext.GetCurrent().GetRenderer().AddScreen(new PauseMenu());
		}

		/// <summary>
		/// The menu of the walkable menu world: demo replay, replays and quitting.
		/// </summary>
		public static void OpenDemoMenu(Controller controller)
		{
			GameContext.GetCurrent().GetRenderer().AddScreen(new DebugMenuScreen());
		}

		/// <summary>
		/// The menu over a replay that was paused or has ended. The replay asks for it on every
		/// frame after its end, so it is opened once.
		/// </summary>
		public static void OpenReplayEndMenu(ReplayScreen replay, Controller controller, bool showQuitToLobby, bool isPause)
		{
			if (GameContext.GetCurrent().GetRenderer().Find<ReplayMenuScreen>() == null)
			{
				GameContext.GetCurrent().GetRenderer().AddScreen(new ReplayMenuScreen(replay, null, replay.GetWorld(), isPause, showQuitToLobby, null));
			}
		}

		/// <summary>
		/// Lists the saved replays; choosing one plays it in place of the current screens.
		/// </summary>
		public static void OpenReplayMenu(OptInPanel parent, Controller controller, Action onClosed = null)
		{
			List<LayoutElement> items = new List<LayoutElement>();
			foreach (string file in GameApp.FileStorage.Split(GameVersion.ReplaysFolder(), "replay"))
			{
				string path = GameVersion.ReplaysFolder() + "/" + file;
				items.Add(MenuFactory2.CreateActionItem(System.IO.Path.GetFileNameWithoutExtension(path), delegate
				{
					IRenderer renderer = GameContext.GetCurrent().GetRenderer();
					renderer.ClearScreens();
					renderer.AddScreen(new ReplayScreen(path, 1f, null, null));
				}));
			}
			OptInPanel dialog = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Replay), items, parent, true, controller);
			if (onClosed != null)
			{
				dialog.OnClosed += onClosed;
			}
		}

		/// <summary>
		/// Lists the save games under SaveGames/; choosing one hands its path to onSelected. The
		/// progress file shares the folder and extension: only files that read as a save are listed.
		/// </summary>
		public static void OpenSaveGameList(Action<string> onSelected, Controller controller)
		{
			List<LayoutElement> items = new List<LayoutElement>();
			foreach (string file in GameApp.FileStorage.Split(GameVersion.SaveGamesFolder(), "sav"))
			{
				string path = GameVersion.SaveGamesFolder() + "/" + file;
				if (SaveManager.ReadSaveFile(path) == null)
				{
					continue;
				}
				items.Add(MenuFactory2.CreateActionItem(System.IO.Path.GetFileNameWithoutExtension(file), delegate
				{
					onSelected(path);
				}));
			}
			MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.BtnChooseSaveGame), items, null, true, controller);
		}

		/// <summary>
		/// Keeps the last save as a save game of its own under SaveGames/, named after the time it
		/// was made. The game screen flushes the last save on every frame: it is written once.
		/// </summary>
		public static void SubmitSave(byte[] data, int length, LoadOptions options)
		{
			DateTime made = options != null ? options.Timestamp : DateTime.Now;
			string path = GameVersion.SaveGamesFolder() + "/" + made.ToString("yyyy-MM-dd_HH-mm-ss") + ".sav";
			if (!GameApp.FileStorage.Exists(path).Result)
			{
				GameApp.FileStorage.WriteBytes(path, data, 0, length);
			}
		}

		/// <summary>
		/// Lists every achievement, the unlocked ones marked.
		/// </summary>
		public static void OpenAchievementsMenu(OptInPanel parent, Controller controller)
		{
			HashSet<AchievementID> unlocked = GameContext.GetCurrent().GetSaveManager().N();
			List<LayoutElement> items = new List<LayoutElement>();
			foreach (AchievementID id in Enum.GetValues(typeof(AchievementID)))
			{
				items.Add(MenuFactory2.CreateStaticLabel(id.ToString(), unlocked.Contains(id) ? "+" : "-", !unlocked.Contains(id)));
			}
			MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Achievements), items, parent, true, controller);
		}

		/// <summary>
		/// Lists the local high scores of the last played mode (the default mode before any game),
		/// best first.
		/// </summary>
		public static void OpenHighscoreMenu(OptInPanel parent, Controller controller)
		{
			Contracts.HighScoreTable table = Contracts.HighScoreTable.Instance ?? new Contracts.HighScoreTable(new Layout.SaveCode());
			table.Load();
			List<LayoutElement> items = new List<LayoutElement>();
			int rank = 1;
			foreach (Contracts.HighScoreEntry entry in table.GetEntries())
			{
				items.Add(MenuFactory2.CreateStaticLabel(rank + ". " + entry.PlayerName, table.FormatScore(entry.Score), false));
				rank++;
			}
			MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Highscore), items, parent, true, controller);
		}

		/// <summary>
		/// Lists every statistic with the value kept in the player's progress.
		/// </summary>
		public static void OpenStatisticsMenu(OptInPanel parent, Controller controller)
		{
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			List<LayoutElement> items = new List<LayoutElement>();
			foreach (StatisticsType type in Enum.GetValues(typeof(StatisticsType)))
			{
				if (type != StatisticsType.None)
				{
					items.Add(MenuFactory2.CreateStaticLabel(type.ToString(), progress.GetStatisticValue(type).ToString(), false));
				}
			}
			MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Statistics), items, parent, true, controller);
		}

		/// <summary>
		/// Asks whether replays may be uploaded.
		/// </summary>
		public static void OpenPrivacyMenu(bool firstTime)
		{
			OptInPanel.ShowAutoUploadOptIn();
		}

		public static void OpenNewsDialog(Strings.Instance title, Strings.Instance text, Action onClosed, bool negative)
		{
			MenuFactory2.CreateInfoDialog(Strings.GetText(title), Strings.GetText(text), onClosed, negative);
		}
	}
}
