/*
 * The game's entry class, built on the XNA/MonoGame Game. The constructor fixes the culture's
 * decimal separator, creates the graphics manager and picks the content root. Device creation
 * reads saved settings and applies window mode and resolution. LoadContent builds the GameContext
 * and the first loading screen, and Update drives the per-frame subsystems in a fixed order.
 * Static fields hold the active screen, network client, window mode and resolutions. The scene
 * helpers run in sequence: CreateScene adds the level, and CanStartMode and PlaceStartingBlocks
 * then look that level up to start it and spawn workers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using GameEngine;
using Game.Terrain;
using Gameplay;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using Scripting;
using GameSession = Scripting.GameSession;

namespace Statistics
{
	public class GameApp : Microsoft.Xna.Framework.Game
	{
		public const float DefaultScale = 1f;

		public static bool EnableVsync;

		public const bool ShowDebugOverlay = false;

		public const bool LogFrames = false;

		public static bool AllowPause;

		public const bool TraceInput = false;

		public const bool SkipIntro = false;

		public const bool VerboseLogging = false;

		public const bool DemoBuild = false;

		public const FailureCode DefaultMode = FailureCode.Option0;

		public static bool CrossEnabled;

		public const bool UseTestServer = false;

		public const bool RecordSessions = false;

		public const bool UseFixedStep = true;

		/// <summary>
		/// Created in LoadContent and made current at the start of every Update.
		/// </summary>
		private GameContext context;

		public long SessionTicks;

		/// <summary>
		/// Must be assigned before the constructor runs, since the constructor calls SetEnabled on
		/// it. The static constructor leaves it unset.
		/// </summary>
		public static IStorage FileStorage;

		public static IKeyBindings Preferences;

		public static ILocalizable Telemetry;

		public static IWagonCommands Network;

		public static IGameClient Profiler;

		public static Func<int, bool> ShouldSkip;

		public static Action OnShutdown;

		public static Action OnStartup;

		public static bool IsFirstRun;

		/// <summary>
		/// GetActiveScreen falls back to defaultController when this is null.
		/// </summary>
		private static IController activeController;

		private static IController defaultController;

		/// <summary>
		/// Replaced with a new client bound to the screen each time SetActiveScreen gets a non-null
		/// controller.
		/// </summary>
		private static NetworkClient networkClient;

		private static bool sceneLoading;

		public static bool Debugging;

		public const bool EnableAudio = true;

		public const bool MockStorage = false;

		public static string LaunchArgs;

		public static string Locale;

		public static Func<GridPoint2> CreateDisplayInfo;

		public static GameGraphicsManager GraphicsManager;

		/// <summary>
		/// An X of 0 means unset; EnsureStoredResolution then fills both axes from the desktop
		/// display mode. Non-windowed modes use this size, and SaveResolution writes it.
		/// </summary>
		private static GridPoint2 storedResolution;

		private static GameWindow window;

		private static GameApp instance;

		/// <summary>
		/// Starts as -1 cast to the enum, which matches none of the named modes. GetWindowMode
		/// returns it only when there is no current GameContext.
		/// </summary>
		private static StatisticsScope windowMode;

		/// <summary>
		/// Written by ApplyResolution and used as the back buffer size while in Windowed mode.
		/// </summary>
		public static GridPoint2 FullscreenResolution;

		public MemoryGraph.MemorySample[] DefaultLayers = MemoryGraph.Samples;

		/// <summary>
		/// Windows API import, called only on Win32NT from OnDeviceCreated.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool SetProcessDPIAware();

		/// <summary>
		/// Returns Option5 only when the "enable_cross" setting (default true) and CrossEnabled are
		/// both true; otherwise Option0. A current GameContext is required.
		/// </summary>
		public static FailureCode GetCrossplayMode()
		{
			if (!GameContext.GetCurrent().GetSettings().GetBool("enable_cross", true))
			{
				return FailureCode.Option0;
			}
			if (!GameApp.CrossEnabled)
			{
				return FailureCode.Option0;
			}
			return FailureCode.Option5;
		}

		public static bool IsWindowActive()
		{
			return GameApp.instance.IsActive;
		}

		public static IController GetActiveScreen()
		{
			return GameApp.activeController ?? GameApp.defaultController;
		}

		/// <summary>
		/// Passing null keeps the old network client, and GetActiveScreen then returns the default
		/// controller.
		/// </summary>
		public static void SetActiveScreen(IController q)
		{
			GameApp.activeController = q;
			if (GameApp.activeController != null)
			{
				GameApp.SetNetworkClient(new NetworkClient(GameApp.activeController));
			}
		}

		public static void TickScreen()
		{
			// Does the same settings reload that Update performs every frame.
			GameApp.GetActiveHost().ReloadSettings();
		}

		public static NetworkClient GetActiveHost()
		{
			return GameApp.networkClient;
		}

		private static void SetNetworkClient(NetworkClient q)
		{
			GameApp.networkClient = q;
		}

		public static bool IsSceneLoading()
		{
			return GameApp.sceneLoading;
		}

		internal static void SetSceneLoading(bool q)
		{
			GameApp.sceneLoading = q;
		}

		/// <summary>
		/// Ends with SetActiveScreen, so a network client exists before the first Update calls
		/// GetActiveHost. CreateDisplayInfo reads GraphicsManager only when invoked, so it works
		/// only after a manager exists.
		/// </summary>
		static GameApp()
		{
			GameApp.EnableVsync = true;
			GameApp.AllowPause = false;
			GameApp.CrossEnabled = false;
			GameApp.Preferences = new KeyboardLayoutProvider();
			GameApp.Telemetry = new NullEmitterSettings();
			GameApp.Profiler = new DemoPlatformService();
			GameApp.ShouldSkip = (int q) => false;
			GameApp.OnShutdown = null;
			GameApp.OnStartup = null;
			GameApp.IsFirstRun = false;
			GameApp.activeController = new SyncedEntity();
			GameApp.defaultController = new SyncedEntity();
			GameApp.sceneLoading = false;
			GameApp.Debugging = false;
			GameApp.LaunchArgs = string.Empty;
			GameApp.Locale = string.Empty;
			GameApp.CreateDisplayInfo = () => (GridPoint2)PairFactory.Create<int, int>(GameApp.GraphicsManager.PreferredBackBufferWidth, GameApp.GraphicsManager.PreferredBackBufferHeight);
			GameApp.windowMode = (StatisticsScope)(-1);
			GameApp.FullscreenResolution = default(GridPoint2);
			GameApp.SetActiveScreen(new SyncedEntity());
		}

		public static StatisticsScope GetWindowMode()
		{
			if (GameContext.HasCurrent())
			{
				// With a context, the saved "windowmode" setting wins over the field, falling back
				// to 2 cast to the enum.
				return (StatisticsScope)GameContext.GetCurrent().GetSettings().GetInt("windowmode", 2);
			}
			return GameApp.windowMode;
		}

		private static void ApplyDisplayMode(StatisticsScope q)
		{
			switch (q)
			{
				case StatisticsScope.Fullscreen:
					// IsEnabled is true only in Fullscreen. Values outside the three named modes
					// change nothing.
					GameApp.GraphicsManager.IsEnabled = true;
					GameApp.GraphicsManager.IsFullScreen = true;
					GameApp.window.IsBorderlessEXT = false;
					return;
				case StatisticsScope.Windowed:
					GameApp.GraphicsManager.IsEnabled = false;
					GameApp.GraphicsManager.IsFullScreen = false;
					GameApp.window.IsBorderlessEXT = false;
					return;
				case StatisticsScope.BorderlessWindowed:
					GameApp.GraphicsManager.IsEnabled = false;
					// Outside Windows, borderless mode goes through a borderless fullscreen SDL
					// window; on Windows it is a borderless window moved to the origin.
					if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					{
						GameApp.window.IsBorderlessEXT = true;
						GameApp.GraphicsManager.IsFullScreen = true;
					}
					else
					{
						GameApp.window.IsBorderlessEXT = true;
						GameApp.GraphicsManager.IsFullScreen = false;
					}
					// Both borderless paths move the window to the top-left corner.
					SDL2.SDL.SDL_SetWindowPosition(GameApp.window.Handle, 0, 0);
					return;
				default:
					return;
			}
		}

		public static void SetWindowMode(StatisticsScope q)
		{
			// Returns early when q equals GetWindowMode(), which reads the saved setting when a
			// context exists.
			if (q == GameApp.GetWindowMode())
			{
				return;
			}
			GameApp.windowMode = q;
			// Non-windowed modes use storedResolution, and Windowed uses FullscreenResolution.
			// Device presentation parameters are updated only in the non-windowed branch.
			if (q != StatisticsScope.Windowed)
			{
				GameApp.GraphicsManager.PreferredBackBufferHeight = GameApp.storedResolution.Y;
				GameApp.GraphicsManager.PreferredBackBufferWidth = GameApp.storedResolution.X;
				if (GameContext.HasCurrent())
				{
					GameContext.GetCurrent().GetGraphicsDevice().PresentationParameters.BackBufferWidth = GameApp.storedResolution.X;
					GameContext.GetCurrent().GetGraphicsDevice().PresentationParameters.BackBufferHeight = GameApp.storedResolution.Y;
				}
			}
			else
			{
				GameApp.GraphicsManager.PreferredBackBufferHeight = GameApp.FullscreenResolution.Y;
				GameApp.GraphicsManager.PreferredBackBufferWidth = GameApp.FullscreenResolution.X;
			}
			// The mode flags are set before ApplyChanges so the device reset uses both the new
			// size and the new mode. Layout and renderer are then resized to match.
			GameApp.ApplyDisplayMode(q);
			GameApp.GraphicsManager.ApplyChanges();
			if (GameContext.HasCurrent())
			{
				GameContext.GetCurrent().GetViewManager().UpdateLayout();
				GameContext.GetCurrent().GetRenderer().OnResize();
			}
		}

		public static void SaveResolution()
		{
			// Does nothing when there are no settings. Otherwise it saves storedResolution and the
			// current mode, not FullscreenResolution.
			if (GameContext.GetCurrent().GetSettings() == null)
			{
				return;
			}
			GameContext.GetCurrent().GetSettings().SetInt("resolutionwidth", GameApp.storedResolution.X);
			GameContext.GetCurrent().GetSettings().SetInt("resolutionheight", GameApp.storedResolution.Y);
			GameContext.GetCurrent().GetSettings().SetInt("windowmode", (int)GameApp.GetWindowMode());
		}

		private static void EnsureStoredResolution()
		{
			if (GameApp.storedResolution.X == 0)
			{
				GameApp.storedResolution.X = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
				GameApp.storedResolution.Y = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
			}
		}

		public static void ApplyStoredResolution()
		{
			GameApp.EnsureStoredResolution();
			GameApp.ApplyResolution(GameApp.storedResolution.X, GameApp.storedResolution.Y);
		}

		/// <summary>
		/// Always records q and r and calls ApplyChanges, but changes the back buffer only in
		/// Windowed. For example, 1280x720 applied in Fullscreen updates FullscreenResolution while
		/// the buffer keeps storedResolution.
		/// </summary>
		public static void ApplyResolution(int q, int r)
		{
			GameApp.FullscreenResolution.X = q;
			GameApp.FullscreenResolution.Y = r;
			if (GameApp.GetWindowMode() == StatisticsScope.Windowed)
			{
				GameApp.GraphicsManager.PreferredBackBufferHeight = GameApp.FullscreenResolution.Y;
				GameApp.GraphicsManager.PreferredBackBufferWidth = GameApp.FullscreenResolution.X;
			}
			GameApp.GraphicsManager.ApplyChanges();
			if (GameContext.HasCurrent())
			{
				GameContext.GetCurrent().GetViewManager().UpdateLayout();
				GameContext.GetCurrent().GetRenderer().OnResize();
			}
		}

		public static void CreateGraphicsManager()
		{
			// The new manager has none of the device event handlers the constructor attaches.
			GameApp.GraphicsManager = new GameGraphicsManager(GameApp.instance);
		}

		public GameApp()
		{
			GameApp.FileStorage.SetEnabled(true);
			GameApp.instance = this;
			// A cloned culture with "." as the decimal separator makes number formatting and
			// parsing on this thread use a dot whatever the system locale.
			CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			culture.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = culture;
			base.Window.Title = "Unrailed!";
			GameGraphicsManager manager = new GameGraphicsManager(this);
			GameApp.GraphicsManager = manager;
			GameApp.window = base.Window;
			GameApp.EnsureStoredResolution();
			// The handlers are attached before the base Game creates the device, so
			// OnDeviceCreated sees the first device.
			manager.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(this.OnPreparingDeviceSettings);
			manager.DeviceCreated += new EventHandler<EventArgs>(this.OnDeviceCreated);
			// An executable directory containing "osx" takes content from "../Resources/Content";
			// any other path uses "Content".
			if (!Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName).Contains("osx"))
			{
				base.Content.RootDirectory = "Content";
				return;
			}
			base.Content.RootDirectory = "../Resources/Content";
		}

		private void OnDeviceCreated(object q, EventArgs r)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				GameApp.SetProcessDPIAware();
			}
			GameApp.GraphicsManager.PreferMultiSampling = true;
			GameApp.GraphicsManager.SynchronizeWithVerticalRetrace = true;
			// Reads its own SavedSettings instance. Width and height default to storedResolution
			// when missing.
			SavedSettings settings = new SavedSettings();
			settings.Load();
			int num = settings.GetInt("resolutionwidth", GameApp.storedResolution.X);
			int num2 = settings.GetInt("resolutionheight", GameApp.storedResolution.Y);
			GameApp.GraphicsManager.PreferredBackBufferWidth = num;
			GameApp.GraphicsManager.PreferredBackBufferHeight = num2;
			// The window mode is applied first, then ApplyResolution records the size and resizes
			// the buffer if the mode is Windowed.
			GameApp.SetWindowMode((StatisticsScope)settings.GetInt("windowmode", 2));
			GameApp.ApplyResolution(num, num2);
		}

		public void OnTextInput(string q)
		{
		}

		private void OnPreparingDeviceSettings(object q, PreparingDeviceSettingsEventArgs r)
		{
			r.GraphicsDeviceInformation.GraphicsProfile = GraphicsProfile.HiDef;
			// Each ApplyChanges resets the device with new parameters: the back buffer keeps its
			// contents across target switches only when every reset asks for it (MonoGame clears it
			// otherwise when a target is set back).
			r.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
		}

		protected override void Initialize()
		{
			// Set on the existing device before base.Initialize, which goes on to call
			// LoadContent.
			base.GraphicsDevice.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
			base.Initialize();
		}

		/// <summary>
		/// Adds entities in this order: a ValueStore (only for TimeAttack while connected, with the
		/// mode read from the save when one is given), then the map, then the camera and object
		/// renderer when a view manager exists, and the level last. Without a save, the seed is the
		/// current tick count cast to uint. The switch uses r, not the save's mode.
		/// </summary>
		public static GameSession CreateScene(GameSession q, GameMode r, IEnumerable<Quad<int, int, int, Controller>> s, SaveCode t = null, bool u = false)
		{
			if (GameApp.LaunchArgs == "?")
			{
				Tower.ResetLimit(1);
			}
			GameContext.GetCurrent().GetUserSession().StopAllSounds();
			TrackMap map = new TrackMap();
			Effects.LevelBase level = null;
			if ((t != null ? t.GetGameMode() : r) == GameMode.TimeAttack && GameApp.GetActiveHost().GetIsConnected())
			{
				q.Add(new ValueStore());
			}
			q.Add(map);
			if (GameContext.GetCurrent().GetViewManager() != null)
			{
				GameContext.GetCurrent().GetViewManager().Reinitialize();
				q.Add(GameContext.GetCurrent().GetViewManager().Camera);
				q.Add(GameContext.GetCurrent().GetViewManager().ObjectRenderer);
			}
			if (t == null)
			{
				t = new SaveCode((uint)DateTime.Now.Ticks, r, GameContext.GetCurrent().GetWindowHost());
			}
			// Most modes turn BonusSpawner off. QuickVSMerged, EndlessRouge, DebugPlayground and
			// Sandbox leave it as it was. BotsOnly and EndlessRouge pick BotLevel when
			// AllowTelemetry is set, and EndlessRougeScene otherwise.
			switch (r)
			{
				case GameMode.Tutorial:
					BonusSpawner.Active = false;
					level = new TutorialLevel(map, s.Count<Quad<int, int, int, Controller>>());
					// The tutorial also adds the object renderer again with false and pauses
					// ReplayRecorder.
					q.Add(GameContext.GetCurrent().GetViewManager().ObjectRenderer, false);
					q.SetSystemPaused<ReplayRecorder>(true);
					break;
				case GameMode.Endless:
					BonusSpawner.Active = false;
					level = new Components.Mode(map, t, null);
					break;
				case GameMode.Quick:
					BonusSpawner.Active = false;
					level = new QuickModeScreen(map, t);
					break;
				case GameMode.QuickVS:
					BonusSpawner.Active = false;
					level = new QuickVersusScreen(map, t);
					break;
				case GameMode.Halloween:
					BonusSpawner.Active = false;
					level = new HalloweenLevel(map, t);
					break;
				case GameMode.TimeAttack:
					BonusSpawner.Active = false;
					level = new TimeAttackLevel(map, t);
					break;
				case GameMode.KingOfTheHill:
					BonusSpawner.Active = false;
					level = new KingOfTheHillMatch(map, t);
					break;
				case GameMode.BotsOnly:
					BonusSpawner.Active = false;
					if (GameContext.AllowTelemetry)
					{
						level = new BotLevel(map, t);
					}
					else
					{
						level = new EndlessRougeScene(map, t);
					}
					break;
				case GameMode.QuickVSMerged:
					level = new QuickVersusLevel(map, t);
					break;
				case GameMode.EndlessRouge:
					if (GameContext.AllowTelemetry)
					{
						level = new BotLevel(map, t);
					}
					else
					{
						level = new EndlessRougeScene(map, t);
					}
					break;
				case GameMode.DebugPlayground:
					level = new DebugPlaygroundLevel(map, t);
					break;
				case GameMode.Sandbox:
					level = new SandboxScreen(map, t);
					break;
			}
			q.Add(level);
			return q;
		}

		/// <summary>
		/// Counts the players in s and passes that count to the LevelBase that CreateScene added.
		/// </summary>
		public static bool CanStartMode(GameSession q, GameMode r, IEnumerable<Quad<int, int, int, Controller>> s, SaveCode t = null, bool u = false)
		{
			int num = 0;
			foreach (Quad<int, int, int, Controller> current in s)
			{
				num++;
			}
			return q.FindEntity<Effects.LevelBase>().StartGame(q.GetEntityManager(), num, u);
		}

		public static void PlaceStartingBlocks(GameSession q, GameMode r, IEnumerable<Quad<int, int, int, Controller>> s, SaveCode t = null, bool u = false)
		{
			Effects.LevelBase level = q.FindEntity<Effects.LevelBase>();
			bool flag = true;
			// BotsOnly spawns no player workers.
			if (r == GameMode.BotsOnly)
			{
				flag = false;
			}
			if (!flag)
			{
				return;
			}
			int num = 0;
			// First and Fourth go to SpawnUnit, Third sets the tool index, and a non-negative
			// Second assigns the slot. The index advances only for spawned workers, so a null
			// spawn lets the next entry reuse its index.
			foreach (Quad<int, int, int, Controller> current in s)
			{
				Worker worker = level.SpawnUnit(num, current.First, current.Fourth);
				if (worker != null)
				{
					worker.SetToolIndex(current.Third);
					if (current.Second >= 0)
					{
						worker.Slots.Set(current.Second, worker);
					}
					if (worker != null && !worker.Removed)
					{
						q.Add(worker);
					}
					num++;
				}
			}
		}

		/// <summary>
		/// The OBJ text refers to "./meshShot.mat", the material file written beside it in storage.
		/// </summary>
		public static void SaveMeshSnapshot(GameSession q)
		{
			StringBuilder stringBuilder = new StringBuilder();
			StringBuilder stringBuilder2 = new StringBuilder();
			GameContext.GetCurrent().GetViewManager().ExportObj(q.GetEntityManager(), "./meshShot.mat", stringBuilder, stringBuilder2);
			GameApp.FileStorage.WriteText("meshShot.obj", stringBuilder.ToString());
			GameApp.FileStorage.WriteText("meshShot.mat", stringBuilder2.ToString());
		}

		protected override void LoadContent()
		{
			// Vsync is switched off and back on before ApplyChanges. Together with a fixed step of
			// 16.67 ms, this gives about 60 updates per second.
			GameApp.GraphicsManager.SynchronizeWithVerticalRetrace = false;
			base.IsFixedTimeStep = true;
			base.TargetElapsedTime = TimeSpan.FromMilliseconds(16.666666030883789);
			GameApp.GraphicsManager.SynchronizeWithVerticalRetrace = true;
			GameApp.GraphicsManager.ApplyChanges();
			// The context needs the device and content manager, so it can only be created here and
			// not in the constructor.
			this.context = GameContext.CreateWithGame(this, base.GraphicsDevice, base.Content, null);
			GameContext.StartConsoleThread();
			GameApp.FileStorage.LoadTexture("Test1234", false);
			// Any UserChanged event ends the process.
			this.context.UserChanged += (object q, EventArgs r) => Process.GetCurrentProcess().Kill();
			GameContext.GetCurrent().GetScreenManager().Pause();
			GameContext.GetCurrent().GetRenderer().AddScreen(new LoadingScreen2());
		}

		protected override void UnloadContent()
		{
			GameApp.GetActiveScreen().Pause();
			GameContext.GetCurrent().GetViewManager().DisposeBuffers();
			GameContext.GetCurrent().GetScreenManager().Stop();
		}

		protected override void Update(GameTime q)
		{
			// Must come first, since every later call goes through GameContext.GetCurrent().
			GameContext.SetCurrent(this.context);
			GameApp.GetActiveHost().ReloadSettings();
			GameContext.FlushSyncLock();
			ScheduledCallback.UpdateAll(q);
			GameContext.GetCurrent().GetWorldState().Update(q);
			GameContext.GetCurrent().GetScreenManager()?.Screen()?.UpdateListener();
			GameContext.GetCurrent().GetUserSession().Update(q);
			GameContext.GetCurrent().GetRenderer().Update(q);
			GameContext.GetCurrent().GetMenuController().Update(q);
			// Save manager updates wait until the screen manager reports ready.
			if (GameContext.GetCurrent().GetScreenManager().IsReady())
			{
				GameContext.GetCurrent().GetSaveManager().Update(q);
			}
			// The frame timer runs only while the window is active.
			GameContext.GetCurrent().GetWorldState().FrameTimer.Enabled = base.IsActive;
			base.Update(q);
			// EndFrame runs after base.Update, so it follows all component updates for the frame.
			GameContext.GetCurrent().GetRenderer().EndFrame();
			if (GameApp.Profiler != null)
			{
				GameApp.Profiler.Poll();
			}
			DebugOverlay.CheatMenu.HandleInput(GameContext.GetCurrent().GetWorldState());
		}

		protected override void OnExiting(object q, ExitingEventArgs r)
		{
		}

		/// <summary>
		/// Does not set the current context itself; it relies on the one Update last set.
		/// </summary>
		protected override void Draw(GameTime q)
		{
			GameContext.GetCurrent().GetRenderer().Draw(GameContext.GetCurrent().GetViewManager(), q);
			base.Draw(q);
		}
	}
}
