using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Callbacks;
using Components;
using App.Contracts;
using Contracts;
using Effects;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Scripting;
using Protocols;
using Screens;
using Statistics;
using Support;

namespace Entities
{
	/// <summary>
	/// The screen a local game is played on: it runs the session's systems, lets players respawn
	/// and open the in-game menu, and when the level has finished stores the replay and the high
	/// score and shows the result screen. It is the offline counterpart of RoomLoadingScreen.
	/// </summary>
	public class GameplayScreen2 : IScreen
	{
		/// <summary>
		/// Whether the result of this game may be stored (replay and high score); a save game
		/// that was not found among the known saves may not.
		/// </summary>
		public bool uploadEnabled = true;

		/// <param name="session">The session built by world generation.</param>
		/// <param name="newGame">False when the session was loaded from a save game.</param>
		public GameplayScreen2(Scripting.GameSession session, bool newGame)
		{
			this.session = session;
			this.newGame = newGame;
			TransitionOnTime = 0f;
			TransitionOffTime = 0f;
			sceneRenderer = session.GetSystem<SceneRenderer>();
			replayRecorder = session.GetSystem<ReplayRecorder>();
			levels = new EntityFilter<LevelBase>(session.GetEntityManager(), false, false);
			levels.Refresh();
		}

		/// <summary>
		/// A new game starts from a clean view; a loaded one keeps the objects the save put in
		/// place and only resets the view settings.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			if (newGame)
			{
				viewManager.ResetObjects();
			}
			else
			{
				viewManager.ResetSettings();
				// A loaded game's workers come asleep and without controllers (SaveManager): each
				// local player takes a free worker of the level, and all are woken, as the menu's
				// play path joins and wakes its workers.
				foreach (Protocols.GameSession player in Protocols.GameSession.GetAll().ToList())
				{
					levels.Items.First().TryPlaceUnit(player.Controller);
				}
				levels.Items.First().Map.GetUnits().ForEach(worker => ((Context)worker).SetAwake(true));
			}
			matchStopwatch.Start();
			session.Add(new MinimapOverlay());
		}

		public override void Unload()
		{
			base.Unload();
			if (disposeOnExit)
			{
				session.Dispose();
				disposeOnExit = false;
			}
		}

		/// <summary>
		/// Runs the session while no other screen covers this one and the in-game menu (a popup,
		/// which pauses the sounds of a local round) is not up; once the level has finished the
		/// match is closed and the result screen takes over the session.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (isCovered || finished || ScreenManager.Find<PauseMenuScreen>() != null)
			{
				return;
			}
			session.Update(gameTime);
			if (levels.Items.Count == 0 || !levels.Items.First().HasFinished())
			{
				return;
			}
			finished = true;
			// A round ended at a station's save button goes back to the lobby, as RoomLoadingScreen
			// does, whose screen writes the save (FlushLastSave); no result, replay or high score.
			if (levels.Items.First().IsAutoPlay())
			{
				ScreenManager.ClearScreens();
				ScreenManager.AddScreen(new GameplayScreen(new LobbyScreen(), false));
				return;
			}
			Task<string> saveTask = FinishMatch(uploadEnabled);
			// The session is handed to the result screen, so it is not disposed on exit.
			disposeOnExit = false;
			session.SetSystemPaused<EntityUpdater>(true);
			// The round's players are back in the menu world, where the back button leads on.
			GameplayScreen gameplay = new GameplayScreen(new Game.Terrain.SaveTaskScene(saveTask), true);
			ScreenManager.ClearScreens();
			ScreenManager.AddScreen(new ResultScreen(session, null, gameplay, null));
		}

		public override void LateUpdate(GameTime gameTime)
		{
			base.LateUpdate(gameTime);
			HandleInput();
			// As RoomLoadingScreen does at the start signal: the level's update (its introduction,
			// which the train's start timer waits for) runs once the map has units.
			if (levelUpdatePending && levels.Items.Count > 0 && levels.Items.First().Map?.GetUnits().Count > 0)
			{
				levels.Items.First().OnUpdate();
				levelUpdatePending = false;
			}
		}

		/// <summary>
		/// Stops the match, stores the replay and (when saveResults) the high score, and reports
		/// the result.
		/// </summary>
		private Task<string> FinishMatch(bool saveResults)
		{
			matchStopwatch.Stop();
			replayRecorder.Stop();
			LevelBase level = levels.Items.First();
			bool levelFinished = level.EndTurn();
			string modeName = GameModeExtensions.GetModeDisplayName(level.GetGameMode());
			Task<string> replayTask = replayRecorder.SaveReplayAsync(modeName + " " + level.GetModeSetting().ToString(), saveResults);
			// A score is added only when EndTurn reports the level as finished.
			if (saveResults && levelFinished)
			{
				HighScoreTable table = new HighScoreTable(level.GetModeSetting());
				table.Load();
				table.AddScore(DateTimeExtensions.Format(DateTime.Now, "dd MMM HH:mm"), level.GetActionCount());
				table.Save();
			}
			MatchStatsReporter.ReportMatchResult(session, matchStopwatch.ElapsedMilliseconds, levelFinished, ToolKind.None);
			return replayTask;
		}

		/// <summary>
		/// Respawn puts the pressing player's worker back where it started; the menu button opens
		/// the in-game menu for that player's worker.
		/// </summary>
		private void HandleInput()
		{
			if (Input.IsPressed(ControllerState.Button.Respawn, false, false, null))
			{
				Worker worker = FindWorker(Input.FindPressed(ControllerState.Button.Respawn, true));
				if (worker != null && !worker.IsDead() && !worker.isDisabled)
				{
					worker.RequestRefresh();
				}
			}
			else if (Input.IsPressed(ControllerState.Button.Menu, false, false, null))
			{
				// The pause menu reports the match itself when it is left early.
				ScreenManager.AddScreen(new PauseMenuScreen(session, false, matchStopwatch.ElapsedMilliseconds));
			}
		}

		private Worker FindWorker(Controller controller)
		{
			if (levels.Items.Count == 0)
			{
				return null;
			}
			foreach (Worker candidate in levels.Items.First().Map.GetUnits())
			{
				if (candidate.GetAssignedController() == controller)
				{
					return candidate;
				}
			}
			return null;
		}

		public override void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime)
		{
			sceneRenderer.Enabled = true;
			session.Draw(target, renderer, gameTime);
		}

		private readonly Scripting.GameSession session;

		private readonly bool newGame;

		private readonly SceneRenderer sceneRenderer;

		private readonly ReplayRecorder replayRecorder;

		private readonly EntityFilter<LevelBase> levels;

		private readonly BlueprintRenderer viewManager = GameContext.GetCurrent().GetViewManager();

		private readonly Stopwatch matchStopwatch = new Stopwatch();

		private bool disposeOnExit = true;

		private bool finished;

		private bool levelUpdatePending = true;
	}
}
