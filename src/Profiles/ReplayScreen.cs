/*
 * Plays a recorded replay inside its own game session and lets the viewer change speed, camera and
 * zoom while it runs. Construction reads the replay and rejects incompatible builds. Initialize
 * builds the session around the player and switches the game to a variable step with a 1/30 s
 * target, which Unload sets back to a fixed 1/60 s. Each Update advances the session while the
 * replay runs; once it finishes, Update hands off to a pending action, a return screen, a gameplay
 * screen or an end menu. ResetReplay, RunUntil and SeekTo rebuild and fast-forward the session,
 * and Draw renders it along with a speed prompt or an exit hint.
 */
namespace Profiles
{
	public class ReplayScreen : Statistics.IScreen
	{
		private enum CameraMode
		{
			Overview,
			FreeCamera,
			TrackPoint,
			CarFollow
		}

		private Entities.ReplayPlayer player;

		private Entities.SceneRenderer sceneRenderer;

		private Scripting.GameSession session;

		/// <summary>
		/// When set, Unload leaves the session undisposed.
		/// </summary>
		private bool sessionDetached;

		private bool paused;

		/// <summary>
		/// True while the speed prompt is kept off screen; SetPaused sets it, and Draw recomputes
		/// it from hudTimer while paused.
		/// </summary>
		private bool hudHidden;

		private bool exiting;

		private bool menuOpen;

		private Contracts.HighScoreTable highScores;

		private bool awaitingStart;

		private Callbacks.IController controller;

		/// <summary>
		/// When false, both UpdateCamera and the keyboard camera controls in Update are skipped.
		/// </summary>
		private bool cameraControlEnabled = true;

		private Support.BlueprintRenderer renderer = Protocols.GameContext.GetCurrent().GetViewManager();

		/// <summary>
		/// Countdown of 4 at low priority. Replay input in Update and pausing both restart it, and
		/// while paused its expiry decides hudHidden.
		/// </summary>
		private Protocols.Countdown hudTimer = new Protocols.Countdown(4f, Callbacks.Priority.Low);

		private Statistics.IScreen returnScreen;

		private Discord.ShapeTimeline promptTimeline;

		/// <summary>
		/// Indexes into the track map's units for the follow mode; UpdateCamera ignores an index
		/// that is out of range.
		/// </summary>
		private int carIndex;

		private int trackIndex;

		/// <summary>
		/// Zoom used by every camera mode except Overview, which forces 1. Keys keep it near the
		/// range 0.05 to 2 in steps of 0.01, and F1 to F5 set presets.
		/// </summary>
		private float zoom = 1f;

		private CameraMode cameraMode;

		/// <summary>
		/// Free-camera position, copied from the live camera when a mode key is pressed and moved
		/// by I, J, K and L.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3 cameraPosition;

		private bool cameraMoved;

		/// <summary>
		/// Only the path constructor sets this, and CanExport requires it to be non-empty.
		/// </summary>
		private string replayPath;

		/// <summary>
		/// Cleared by ResetReplay, so LateUpdate adds the overlays once to each new session.
		/// </summary>
		private bool overlaysAdded;

		/// <summary>
		/// Idle countdown of 20, used by LateUpdate after the replay has finished in debug mode.
		/// </summary>
		private Protocols.Countdown idleTimer = new Protocols.Countdown(20f, Callbacks.Priority.Low);

		private Entities.TrackMap trackMap;

		/// <summary>
		/// When set, Update calls this on every frame after the replay finishes, in place of all
		/// the other end-of-replay paths.
		/// </summary>
		public System.Action pendingAction;

		/// <summary>
		/// While true, Draw renders nothing.
		/// </summary>
		public bool isSuspended;

		[System.Runtime.CompilerServices.SpecialName]
		public Entities.ReplayPlayer GetReplay()
		{
			return player;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsPaused()
		{
			return paused;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetPaused(bool q)
		{
			// Pausing starts the prompt countdown and hides the prompt; Draw then shows it again
			// until the countdown expires. Unpausing stops the countdown and shows the prompt.
			paused = q;
			if (q)
			{
				hudTimer.Start();
				hudHidden = true;
			}
			else
			{
				hudTimer.Stop();
				hudHidden = false;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsExiting()
		{
			return exiting;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetExiting(bool q)
		{
			exiting = q;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsMenuOpen()
		{
			return menuOpen;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetMenuOpen(bool q)
		{
			menuOpen = q;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Contracts.HighScoreTable GetSettings()
		{
			return highScores;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetSettings(Contracts.HighScoreTable q)
		{
			highScores = q;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsAwaitingStart()
		{
			return awaitingStart;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetAwaitingStart(bool q)
		{
			awaitingStart = q;
		}

		public ReplayScreen(string path, float speed = 1f, Statistics.IScreen returnTo = null, Callbacks.IController inputController = null)
			: this(Statistics.GameApp.FileStorage.OpenStream(path).Result, speed, returnTo, inputController)
		{
			replayPath = path;
		}

		public ReplayScreen(System.IO.Stream stream, float speed = 1f, Statistics.IScreen returnTo = null, Callbacks.IController inputController = null)
		{
			controller = inputController;
			base.SetAcceptsInput(true);
			player = new Entities.ReplayPlayer(new Scripting.EntityCreator(), stream);
			player.PlaybackSpeed = speed;
			returnScreen = returnTo;
			// The build check runs right after loading, so an incompatible replay throws before
			// the prompt is created or any session exists.
			if (!IsCompatible())
			{
				throw new System.Exception("Replay incompatible");
			}
			// The prompt text is combined with the four replay buttons, and Draw appends the
			// current speed to its name each frame.
			promptTimeline = Protocols.Strings.BuildPromptWithFallback(Protocols.Strings.GetText(Protocols.Strings.Instance.ReplayText), new Callbacks.ControllerState.Button[] { Callbacks.ControllerState.Button.ReplayHalt, Callbacks.ControllerState.Button.ReplaySlower, Callbacks.ControllerState.Button.ReplayFaster, Callbacks.ControllerState.Button.ReplayResume });
		}

		public bool HasBlockedContent()
		{
			// Stops at the first player id for which CanJoin returns true, shows an error dialog
			// and returns true. With no players it returns false and shows no dialog.
			bool flag = false;
			foreach (System.Collections.Generic.KeyValuePair<string, Effects.Pair<string, System.Collections.Generic.List<int>>> item in player.Profile.PlayersById)
			{
				if (Statistics.GameApp.Profiler.CanJoin(item.Key, true))
				{
					flag = true;
					break;
				}
			}
			if (flag)
			{
				Statistics.MenuFactory2.CreateInfoDialog(Protocols.Strings.GetText(Protocols.Strings.Instance.Error), Protocols.Strings.GetText(Protocols.Strings.Instance.ReplayUGCBlocked), delegate
				{
				}, false);
				return true;
			}
			return false;
		}

		public bool IsCompatible()
		{
			return Support.GameVersion.IsCompatibleVersion(player.Profile.Build);
		}

		public override void Initialize()
		{
			// Renderer objects and effect settings are reset before each new session, which
			// matters because ResetReplay calls Initialize again.
			renderer.ResetObjects();
			renderer.DistortionEnabled = false;
			renderer.BlurScale = 0f;
			renderer.DistortionAmount = 2f;
			// The sceneRenderer field is assigned inside the builder chain, so Draw toggles the
			// same renderer instance that the session holds.
			session = new Scripting.BatchBuilder().Add(player).Add(new Entities.ConnectionResolver()).Add(new Entities.OrderedUpdateSystem(true)).Add(sceneRenderer = new Entities.SceneRenderer()).Add(new Entities.EmptyGameSystem()).ToBatch();
			// Present is called with null times both before and after Play, so the session
			// presents once in its initial state and once after playback starts.
			session.GetEntityManager().Present((Microsoft.Xna.Framework.GameTime)null, (Microsoft.Xna.Framework.GameTime)null);
			player.Play();
			session.GetEntityManager().Present((Microsoft.Xna.Framework.GameTime)null, (Microsoft.Xna.Framework.GameTime)null);
			// Variable time step with a 1/30 s target while replaying; Unload restores a fixed
			// step at 1/60 s.
			Protocols.GameContext.GetCurrent().Game.IsFixedTimeStep = false;
			Protocols.GameContext.GetCurrent().Game.TargetElapsedTime = System.TimeSpan.FromSeconds(0.033333333333333333);
		}

		public GameEngine.GameMode GetGameMode()
		{
			return session.FindEntity<Effects.LevelBase>().GetGameMode();
		}

		public void ResetReplay()
		{
			overlaysAdded = false;
			// The player is taken out before the session is disposed, then rewound and added to
			// the new session that Initialize builds.
			session.Remove(player);
			session.Dispose();
			player.ResetTimeline();
			Initialize();
		}

		public override void Unload()
		{
			base.Unload();
			if (!sessionDetached)
			{
				session.Dispose();
			}
			Protocols.GameContext.GetCurrent().Game.IsFixedTimeStep = true;
			Protocols.GameContext.GetCurrent().Game.TargetElapsedTime = System.TimeSpan.FromSeconds(0.016666666666666666);
		}

		public override void LateUpdate(Microsoft.Xna.Framework.GameTime q)
		{
			base.LateUpdate(q);
			// The overlays are added on the first LateUpdate after each Initialize, not during
			// Initialize.
			if (!overlaysAdded)
			{
				session.Add((Scripting.Context)new Interop2.NameplateHud());
				session.Add((Scripting.Context)new Interop2.MinimapOverlay());
				overlaysAdded = true;
			}
			// The idle logic below runs only when the replay has finished and the debug mode flag
			// is set.
			if (player == null || !player.IsFinished() || !Protocols.GameContext.GetCurrent().GetDebugModeFlag())
			{
				return;
			}
			// Any of the listed presses or triggers restarts the idle countdown; otherwise it
			// keeps running. In both cases it is then updated once more.
			if (!Input.IsPressed(Callbacks.ControllerState.Button.ReplayResume, false, false, (Callbacks.Controller)null) && !Input.IsPressed(Callbacks.ControllerState.Button.ReplayHalt, false, false, (Callbacks.Controller)null) && !Input.IsPressed(Callbacks.ControllerState.Button.Dash, false, false, (Callbacks.Controller)null) && !Input.IsPressed(Callbacks.ControllerState.Button.Help, false, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.ReplayFaster, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.ReplaySlower, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.GameDown, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.GameRight, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.GameLeft, false, (Callbacks.Controller)null) && !Input.IsTriggered(Callbacks.ControllerState.Button.GameUp, false, (Callbacks.Controller)null))
			{
				idleTimer.Update(q);
			}
			else
			{
				idleTimer.Stop();
				idleTimer.Start();
			}
			idleTimer.Update(q);
			// On expiry every screen is cleared, the main menu is opened, and a video screen is
			// pushed on top of it.
			if (idleTimer.IsExpired)
			{
				Protocols.GameSession.e();
				ScreenManager.ClearScreens();
				ScreenManager.AddScreen(new GameplayScreen(new Screens.MainMenuScreen(), false));
				ScreenManager.AddScreen(new Interop2.VideoScreen());
			}
		}

		private void UpdateCamera()
		{
			if (!cameraControlEnabled)
			{
				return;
			}
			CameraBase camera = Protocols.GameContext.GetCurrent().GetViewManager().Camera;
			// The map is looked up again when missing or when it is no longer active, since a reset
			// replaces the session.
			if (trackMap == null || !trackMap.IsActive)
			{
				trackMap = session.FindEntity<Entities.TrackMap>();
			}
			// Overview only resets zoom to 1 and leaves the position alone, FreeCamera applies the
			// stored position, and the two follow modes recompute the position from the map on
			// each call.
			switch (cameraMode)
			{
			default:
				return;
			case CameraMode.Overview:
				camera.SetZoom(1f);
				return;
			case CameraMode.FreeCamera:
				camera.SetZoom(zoom);
				camera.SetPosition(cameraPosition);
				return;
			case CameraMode.TrackPoint:
				camera.SetZoom(zoom);
				if (trackMap != null && trackIndex < trackMap.Tracks.Count)
				{
					// The camera sits 20 units back along its look direction from the track head,
					// raised 0.64 on Z; for example, a head at (5, 5, 0) with the camera looking
					// along +X gives (-15, 5, 0.64).
					camera.SetPosition(-20f * camera.GetLookDirection() + trackMap.Tracks[trackIndex].GetHeadPosition() + new Microsoft.Xna.Framework.Vector3(0f, 0f, 0.64f));
				}
				break;
			case CameraMode.CarFollow:
				camera.SetZoom(zoom);
				// Same placement as TrackPoint, but aimed at a unit's world position with a 0.71 Z
				// offset; an index past the unit count leaves the camera where it was.
				if (trackMap != null && carIndex < trackMap.GetUnits().Count)
				{
					camera.SetPosition(-20f * camera.GetLookDirection() + trackMap.GetUnits()[carIndex].WorldPosition + new Microsoft.Xna.Framework.Vector3(0f, 0f, 0.71f));
				}
				break;
			}
		}

		public override void Update(Microsoft.Xna.Framework.GameTime q)
		{
			base.Update(q);
			// While the replay runs, the session and camera advance. Once it finishes, the branch
			// below picks where to go and returns before any input is handled, and it repeats on
			// every Update while the replay stays finished.
			if (!player.IsFinished())
			{
				session.Update(q);
				UpdateCamera();
			}
			if (player.IsFinished())
			{
				// Priority order is the pending action, then exiting, then the lobby or end menu
				// when no return screen was given, and otherwise the return screen.
				if (pendingAction != null)
				{
					pendingAction();
				}
				else if (IsExiting())
				{
					ScreenManager.ClearScreens();
					ScreenManager.AddScreen(new GameplayScreen((Entities.GameModeBase)null, false));
				}
				else if (returnScreen == null)
				{
					// With no return screen, awaiting start goes straight to a gameplay screen
					// with a SaveTaskScene; otherwise the end menu opens with its last flag false.
					if (IsAwaitingStart())
					{
						ScreenManager.ClearScreens();
						ScreenManager.AddScreen(new GameplayScreen(new global::Game.Terrain.SaveTaskScene(), false));
					}
					else
					{
						Statistics.MenuFactory.OpenReplayEndMenu(this, (Callbacks.Controller)null, IsAwaitingStart(), false);
					}
				}
				else
				{
					ScreenManager.AddScreen(returnScreen);
				}
				return;
			}
			Protocols.GameContext.GetCurrent().GetLobby().Update(q, true);
			// Only one of menu, slower, faster, resume and halt is handled per frame, checked in
			// that order.
			if (Input.IsPressed(Callbacks.ControllerState.Button.Menu, false, false, (Callbacks.Controller)null))
			{
				if (returnScreen == null)
				{
					Statistics.MenuFactory.OpenReplayEndMenu(this, (Callbacks.Controller)null, IsAwaitingStart(), true);
				}
				else
				{
					ScreenManager.AddScreen(returnScreen);
				}
			}
			else if (Input.IsTriggered(Callbacks.ControllerState.Button.ReplaySlower, false, (Callbacks.Controller)null))
			{
				Entities.ReplayPlayer slowerPlayer = player;
				// Slower steps down by 0.25 and clamps at 0, so 0.1 becomes -0.15 and then 0.
				slowerPlayer.PlaybackSpeed = slowerPlayer.PlaybackSpeed - 0.25;
				double minSpeed = 0.0;
				double currentSpeed = player.PlaybackSpeed;
				player.PlaybackSpeed = System.Math.Max(minSpeed, currentSpeed);
			}
			else if (Input.IsTriggered(Callbacks.ControllerState.Button.ReplayFaster, false, (Callbacks.Controller)null))
			{
				Entities.ReplayPlayer fasterPlayer = player;
				// Faster steps up by 0.25 and clamps at 100, so 99.9 becomes 100.15 and then 100.
				fasterPlayer.PlaybackSpeed = fasterPlayer.PlaybackSpeed + 0.25;
				double maxSpeed = 100f;
				double newSpeed = player.PlaybackSpeed;
				player.PlaybackSpeed = System.Math.Min(maxSpeed, newSpeed);
			}
			else if (Input.IsPressed(Callbacks.ControllerState.Button.ReplayResume, false, false, (Callbacks.Controller)null))
			{
				// Resume sets normal speed 1 and halt sets 0; a speed of 0 also disables the scene
				// renderer in Draw.
				player.PlaybackSpeed = 1.0;
			}
			else if (Input.IsPressed(Callbacks.ControllerState.Button.ReplayHalt, false, false, (Callbacks.Controller)null))
			{
				player.PlaybackSpeed = 0.0;
			}
			if (cameraControlEnabled)
			{
				CameraBase camera = Protocols.GameContext.GetCurrent().GetViewManager().Camera;
				// The pan step scales with frame time and is multiplied by zoom when applied: 16
				// ms gives 0.16, so at zoom 0.5 one press moves 0.08.
				float step = 0.01f * (float)q.ElapsedGameTime.TotalMilliseconds;
				// The keys form one else-if chain, so only the first matched key acts in a frame;
				// each mode key copies the live camera position and clears cameraMoved.
				if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D0))
				{
					cameraMode = CameraMode.Overview;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D1))
				{
					cameraMode = CameraMode.FreeCamera;
					cameraPosition = camera.GetPosition();
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D2))
				{
					cameraMode = CameraMode.TrackPoint;
					cameraPosition = camera.GetPosition();
					trackIndex = 0;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D3))
				{
					cameraMode = CameraMode.TrackPoint;
					cameraPosition = camera.GetPosition();
					trackIndex = 1;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D4))
				{
					cameraMode = CameraMode.CarFollow;
					cameraPosition = camera.GetPosition();
					carIndex = 0;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D5))
				{
					cameraMode = CameraMode.CarFollow;
					cameraPosition = camera.GetPosition();
					carIndex = 1;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D6))
				{
					cameraMode = CameraMode.CarFollow;
					cameraPosition = camera.GetPosition();
					carIndex = 2;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.D7))
				{
					cameraMode = CameraMode.CarFollow;
					cameraPosition = camera.GetPosition();
					carIndex = 3;
					cameraMoved = false;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.PageDown))
				{
					// PageDown lowers zoom only while it is above 0.05, and PageUp raises it only
					// while it is below 2, one 0.01 step per press, so zoom can land up to one
					// step past either bound.
					if (zoom > 0.05f)
					{
						zoom -= 0.01f;
					}
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.PageUp))
				{
					if (zoom < 2f)
					{
						zoom += 0.01f;
					}
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.F1))
				{
					zoom = 1f;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.F2))
				{
					zoom = 0.5f;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.F3))
				{
					zoom = 0.4f;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.F4))
				{
					zoom = 0.3f;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.F5))
				{
					zoom = 0.2f;
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.I))
				{
					// Panning changes only the stored free-camera position, which UpdateCamera
					// applies only in FreeCamera mode.
					cameraPosition += new Microsoft.Xna.Framework.Vector3(0f, step * zoom, 0f);
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.J))
				{
					cameraPosition += new Microsoft.Xna.Framework.Vector3(0f - step * zoom, 0f, 0f);
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.K))
				{
					cameraPosition += new Microsoft.Xna.Framework.Vector3(0f, 0f - step * zoom, 0f);
				}
				else if (Input.FrameTimer.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.L))
				{
					cameraPosition += new Microsoft.Xna.Framework.Vector3(step * zoom, 0f, 0f);
				}
			}
			// Replay input restarts the prompt countdown, and while exiting the same input leaves
			// for a gameplay screen with no game mode.
			if (Input.IsPressed(Callbacks.ControllerState.Button.ReplayResume, false, false, (Callbacks.Controller)null) || Input.IsPressed(Callbacks.ControllerState.Button.ReplayHalt, false, false, (Callbacks.Controller)null) || Input.IsPressed(Callbacks.ControllerState.Button.Dash, false, false, (Callbacks.Controller)null) || Input.IsPressed(Callbacks.ControllerState.Button.Help, false, false, (Callbacks.Controller)null) || Input.IsTriggered(Callbacks.ControllerState.Button.ReplayFaster, false, (Callbacks.Controller)null) || Input.IsTriggered(Callbacks.ControllerState.Button.ReplaySlower, false, (Callbacks.Controller)null))
			{
				hudTimer.Start();
				if (IsExiting())
				{
					ScreenManager.ClearScreens();
					ScreenManager.AddScreen(new GameplayScreen((Entities.GameModeBase)null, false));
				}
			}
		}

		public void RunUntil(System.Func<bool> condition, Microsoft.Xna.Framework.GameTime gameTime)
		{
			System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
			// The replay is rebuilt from its start, and the user session is disabled until the
			// loop ends. The condition is checked before each step of 45, so a condition that is
			// already true advances nothing.
			ResetReplay();
			Protocols.GameContext.GetCurrent().GetUserSession().isDisabled = true;
			stopwatch.Restart();
			while (!condition())
			{
				player.Advance(45, gameTime);
			}
			// The session is updated only once after the loop, at the player's current time, and
			// the camera is placed for that moment before the elapsed wall time is logged.
			session.Update(player.CurrentTime);
			UpdateCamera();
			stopwatch.Stop();
			Protocols.Log.Write($"It took {45}:{stopwatch.Elapsed.TotalSeconds}s", Protocols.Log.LogLevel.Info);
			Protocols.GameContext.GetCurrent().GetUserSession().isDisabled = false;
		}

		public void SeekTo(float target)
		{
			Effects.LevelBase level = null;
			// Fast-forwards until the level's action count reaches target; for a target of 3, the
			// loop stops on the first check where GetActionCount returns 3 or more. While no level
			// is found, the loop keeps advancing.
			RunUntil(delegate
			{
				// The level is looked up again when missing or when its Removed flag is set, because
				// ResetReplay replaces the session.
				if (level == null || level.Removed)
				{
					level = session.FindEntity<Effects.LevelBase>();
				}
				if (level == null)
				{
					return false;
				}
				return level.GetActionCount() >= target;
			}, new Microsoft.Xna.Framework.GameTime());
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Scripting.GameSession GetWorld()
		{
			return session;
		}

		public bool CanExport()
		{
			// Export needs a passing hash check on the profile, a stored file path, a replayable
			// profile and at least one player. The stream constructor never sets the path, so a
			// replay opened from a stream cannot be exported.
			if (Protocols.GameContext.GetCurrent().GetMenuController().CanUseHash(player.Profile) && !string.IsNullOrEmpty(replayPath) && player.Profile.IsReplayable)
			{
				return player.Profile.PlayersById.Count > 0;
			}
			return false;
		}

		public System.Threading.Tasks.Task<bool> SaveReplayAsync()
		{
			// Writes the profile back to the same path it was loaded from.
			return Statistics.GameApp.FileStorage.WriteResults(replayPath, player.Profile, true);
		}

		public override void Draw(Microsoft.Xna.Framework.Graphics.RenderTarget2D q, Support.BlueprintRenderer r, Microsoft.Xna.Framework.GameTime s)
		{
			if (!isSuspended)
			{
				// The scene renderer runs only while playback speed is nonzero, the replay is
				// unfinished and the screen is active, but the session still draws every frame,
				// using the replay's time when it has one.
				sceneRenderer.Enabled = (player == null || player.PlaybackSpeed != 0.0) && !player.IsFinished() && IsActive();
				session.Draw(q, r, player.CurrentTime == null ? s : player.CurrentTime);
				if (paused)
				{
					// While paused, the prompt stays visible until hudTimer expires.
					hudTimer.Update(s);
					hudHidden = hudTimer.IsExpired;
				}
				if (!IsActive())
				{
					return;
				}
				if (IsExiting())
				{
					// The exit hint's alpha follows a sine of game time in milliseconds divided by
					// 700, so it pulses with a period of about 4.4 seconds.
					r.Batcher.BeginWorldSpace(MenuOffset, FadeAlpha * (float)System.Math.Sin(s.TotalGameTime.TotalMilliseconds / 700.0));
					r.Batcher.DrawStringAligned("press any button to continue", new Microsoft.Xna.Framework.Vector2(1600f, 625f), Microsoft.Xna.Framework.Vector2.Zero, Protocols.GameContext.GetCurrent().GetScreenManager().Font(), 0.8f, Contracts.Axis.Option2);
					r.Batcher.EndWorldSpace();
				}
				else
				{
					// The prompt is skipped in debug mode and whenever hudHidden is set.
					if (Protocols.GameContext.GetCurrent().GetDebugMode() || hudHidden)
					{
						return;
					}
					float width = r.ViewportWidth;
					float height = r.ViewportHeight;
					float scaleFactor = 0.0002037037f;
					float batcherScale = r.Batcher.Scale;
					// The text scale grows with viewport height: at a height of 1080 and a batcher
					// scale of 1 it is about 0.22. The text is placed 10% across and 90% down, for
					// example at (192, 972) on a 1920 by 1080 viewport.
					float z = scaleFactor * height * batcherScale;
					// The prompt text ends with the raw speed value, for example 1.25.
					string text = promptTimeline.Name() + " " + player.PlaybackSpeed;
					Microsoft.Xna.Framework.Vector2 position = default(Microsoft.Xna.Framework.Vector2);
					position.X = width * 0.1f;
					position.Y = height * 0.9f;
					Microsoft.Xna.Framework.Vector2 zero = Microsoft.Xna.Framework.Vector2.Zero;
					r.Batcher.GetSpriteBatch().Begin();
					r.Batcher.DrawRichText2D(text, promptTimeline.GetShapesAt(s), position, zero, Protocols.GameContext.GetCurrent().GetScreenManager().Font(), z, Microsoft.Xna.Framework.Color.White, Contracts.Axis.Option0);
					r.Batcher.GetSpriteBatch().End();
				}
			}
		}
	}
}
