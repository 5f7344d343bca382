/*
 * Holds a shared game context: service objects exposed through getters (renderer, view, sound,
 * saves, settings, progress, statistics, screen host), many per-instance display flags,
 * process-wide static switches, and the list of game sessions. CreateWithGame builds a context for
 * a running game: it loads progress and settings, copies some saved values into flags, and creates
 * services that need the graphics device. CreateGame needs no graphics device and fills most
 * service slots with simple implementations such as NullControllerManager and FixedSizeScreen.
 * StartConsoleThread starts a background loop that reads commands from standard input and acts on
 * the newest session in the list. Its mouse teleport moves an entity only inside a handshake that
 * another thread completes by calling FlushSyncLock.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Protocols
{
    public class GameContext
    {
        public const int SlotCount = 24;
        /// <summary>
        /// This is a public delegate field, not an event, so outside code can assign or invoke it
        /// directly; RaiseUserChanged is the in-class way to fire it.
        /// </summary>
        public EventHandler UserChanged;
        /// <summary>
        /// The process-wide instance that GetCurrent returns. MakeCurrent and SetCurrent both
        /// overwrite it, so the last context made current wins, and the console thread always works
        /// through it.
        /// </summary>
        private static GameContext current;
        private int sessionId;
        private Statistics.IRenderer renderer;
        private Contracts.IGameHost screenManager;
        private bool isReady;
        private Support.BlueprintRenderer viewManager;
        private Statistics.SoundManager userSession;
        private Interop2.ISaveManager saveManager;
        private GraphicsDevice graphicsDevice;
        private ContentManager content;
        private Profiles.ProgressSaveData menuController;
        private DebugOverlay lobby;
        private Callbacks.ControllerManager worldState;
        private Statistics.StatisticsRegistry gameEvents;
        private Contracts.SavedSettings settings;
        private Callbacks.ClockSync replayRecorder;
        private bool showHud;
        private bool enableChat;
        private bool showMinimap;
        private bool enableSound;
        private bool showTutorial;
        private bool allowPause;
        private bool debugMode;
        private bool showFps;
        private bool autoSave;
        private bool useVsync;
        public bool ForceRefresh;
        public bool IsDemo;
        public bool AllowReconnect;
        private bool fullscreen;
        private bool isOfflineMode;
        private Difficulty joinPolicy;
        private bool hideSessionId;
        /// <summary>
        /// Captured once in the constructor. The version and window checks further down read this
        /// stored value, so they keep answering from construction time for the life of the context.
        /// </summary>
        private Scripting.Bounds today;
        private bool logEnabled;
        private bool showCursor;
        private readonly Contracts.AnimationCache inputBindings;
        private bool enableCheats;
        private Contracts.Mode windowHost;
        private bool isLoading;
        private bool isPaused;
        private int priority;
        public const bool UseNativeInput = true;
        public const bool UseSafeMode = true;
        public const bool UseLegacyPath = false;
        public Microsoft.Xna.Framework.Game Game;
        public bool IsActive;
        public bool IsHeadless;
        public static int FrameCount;
        internal bool IsDirty;
        /// <summary>
        /// Makes every call to StartConsoleThread after the first do nothing, so only one reader
        /// task is started.
        /// </summary>
        private static bool consoleThreadStarted = false;
        /// <summary>
        /// A separate writer over the raw standard output stream. WriteLine flushes it after every
        /// line, so console replies appear at once instead of waiting in the writer's buffer.
        /// </summary>
        private static StreamWriter consoleOut = new StreamWriter(Console.OpenStandardOutput());
        public static bool UseHttps = true;
        private static bool isEditorMode = false;
        public static bool AllowTelemetry = true;
        private static bool allowRecording = true;
        private static bool allowInput = true;
        private static bool useDebugCamera = false;
        private static bool useLocalSave = true;
        private static bool requireLogin = false;
        private static string serverRegion = "Default";
        public static bool EnableExperiments = false;
        public static bool EnableAudio = true;
        public static bool EnableReplays = false;
        /// <summary>
        /// syncRequested, syncReady and syncLock form the handshake between the console teleport
        /// and FlushSyncLock. The console side raises syncRequested and waits for syncReady while
        /// holding syncLock. FlushSyncLock then cannot finish until the console side releases the
        /// lock.
        /// </summary>
        private static bool syncRequested = false;
        private static bool syncReady = false;
        private static readonly object syncLock = new object();

        [SpecialName]
        public static GameContext GetCurrent()
        {
            return current;
        }

        [SpecialName]
        public static void SetCurrent(GameContext context)
        {
            // Accepts null; after that, HasCurrent returns false and any caller that dereferences
            // GetCurrent throws.
            current = context;
        }

        [SpecialName]
        public static bool HasCurrent()
        {
            return current != null;
        }

        private static void WriteLine(string text)
        {
            consoleOut.WriteLine(text);
            // Flushing here is what makes each reply visible right away on standard output.
            consoleOut.Flush();
        }

        public static void StartConsoleThread()
        {
            // The flag is set before the task is queued, so a second call finds it true and
            // returns without starting another reader.
            if (!consoleThreadStarted)
            {
                consoleThreadStarted = true;
                // The loop never exits: each break only leaves the switch or the inner mouse loop,
                // and every exception is caught. The thread-pool thread running it stays busy for
                // the rest of the process.
                Task.Run(() =>
                {
                    // args holds the command being run. lastArgs and repeatCount carry state
                    // between iterations so that "repeat" can replay the previous command.
                    string[] args = null;
                    string[] lastArgs = null;
                    int repeatCount = 0;
                    int delay = 500;
                    while (true)
                    {
                        // Polls every 500 ms, and this wait happens even while the chat flag is
                        // off, so the loop stays idle rather than spinning.
                        Thread.Sleep(delay);
                        try
                        {
                            // Standard input is read only while the current context's chat flag is
                            // set. If no context is current, this call throws, the catch prints
                            // the exception, and the loop tries again after the delay.
                            if (GetCurrent().GetEnableChat())
                            {
                                args = null;
                                // A pending repeat does not read input. It prints the remaining
                                // count and the command, counts down, waits one more delay, and
                                // runs lastArgs again.
                                if (repeatCount > 0)
                                {
                                    GameContext.WriteLine(repeatCount.ToString());
                                    GameContext.WriteLine(string.Join(" ", lastArgs));
                                    repeatCount--;
                                    Thread.Sleep(delay);
                                    args = lastArgs;
                                }
                                else
                                {
                                    string text = null;
                                    // ReadLine blocks this thread until a line arrives. It returns
                                    // null at end of input, which the empty check below treats
                                    // like a blank line.
                                    text = Console.ReadLine();
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }
                                    // Splitting with a null separator splits on whitespace.
                                    // Doubled spaces therefore give empty elements: "destroy  5"
                                    // yields args[1] == "", which TryParse turns into 0.
                                    args = text.Split(null);
                                }
                                // "repeat N" runs the previous command once now and N more times
                                // on later iterations. After "destroy 5", "repeat 3" runs destroy
                                // 5 immediately, then three more times after printing 3, 2 and 1.
                                // A non-numeric N gives 0, so the command runs only once. With no
                                // earlier command, args becomes null and the next line throws into
                                // the catch.
                                if (args[0] == "repeat")
                                {
                                    int.TryParse(args[1], out repeatCount);
                                    args = lastArgs;
                                }
                                else
                                {
                                    // Only non-repeat commands are remembered, so "repeat" never
                                    // replays itself.
                                    lastArgs = args;
                                }
                                // Only this switch lowercases the command word. The "repeat" check
                                // above is exact, so "Repeat 3" reaches this switch and matches no
                                // case.
                                switch (args[0].ToLower())
                                {
                                    case "destroy":
                                        {
                                            // A non-numeric id becomes 0. The type pattern means
                                            // an id that does not resolve to a SceneNode is
                                            // ignored.
                                            int.TryParse(args[1], out int entityId);
                                            if (GetCurrent().GetEntities().LastOrDefault().FindEntity(entityId) is Presentation.SceneNode node)
                                            {
                                                node.Destroy(false);
                                            }
                                            break;
                                        }
                                    case "explode":
                                        {
                                            // Takes a model index and an entity id. The explosion
                                            // uses the model from the screen host's FindSlot and
                                            // the entity's world position, velocity and position,
                                            // and is added to the newest session.
                                            int.TryParse(args[1], out int modelIndex);
                                            int.TryParse(args[2], out int entityId);
                                            Scripting.GameSession session = GetCurrent().GetEntities().LastOrDefault();
                                            Presentation.SceneNode node = session.FindEntity(entityId) as Presentation.SceneNode;
                                            session.Add(new Effects.ModelExplosion(GetCurrent().GetScreenManager().FindSlot(modelIndex), node.WorldPosition, node.Velocity(), node.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
                                            break;
                                        }
                                    case "players":
                                        {
                                            Scripting.GameSession session = GetCurrent().GetEntities().LastOrDefault();
                                            if (session == null)
                                            {
                                                // continue restarts the outer loop, so with no
                                                // session nothing is printed and the rest of the
                                                // switch is skipped.
                                                continue;
                                            }
                                            GameContext.WriteLine("Player List:");
                                            GameContext.WriteLine("Name\tId\tPosX\tPosY\tModel\tModelId");
                                            // Prints one tab-separated row per Worker in the
                                            // newest session, in the column order of the header
                                            // above, with positions to two decimals.
                                            foreach (Gameplay.Worker worker in session.EnumerateOfType<Gameplay.Worker>())
                                            {
                                                GameContext.WriteLine(string.Format("{0}\t{1}\t{2:0.00}\t{3:0.00}\t{4}\t{5}", worker.GetDisplayName(), worker.EntityId, worker.WorldPosition.X, worker.WorldPosition.Y, worker.RenderState.Name, worker.GetWorkerId()));
                                            }
                                            break;
                                        }
                                    case "list":
                                        {
                                            // Looks the name up as a full type name first, then
                                            // falls back to the first type in this assembly whose
                                            // simple name matches. If neither matches, First
                                            // throws and the catch prints it.
                                            Type type = Assembly.GetExecutingAssembly().GetType(args[1], throwOnError: false);
                                            if (type == null)
                                            {
                                                type = Assembly.GetExecutingAssembly().GetTypes().First((Type candidate) => candidate.Name == args[1]);
                                            }
                                            // Invokes DumpEntities with the found type as its
                                            // generic argument. A type that does not derive from
                                            // Scripting.Context breaks the generic constraint, so
                                            // MakeGenericMethod throws.
                                            typeof(GameContext).GetMethod("DumpEntities", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).Invoke(null, new object[0]);
                                            break;
                                        }
                                    case "liste":
                                        {
                                            Scripting.GameSession session = GetCurrent().GetEntities().LastOrDefault();
                                            if (session == null)
                                            {
                                                continue;
                                            }
                                            // Every argument after the command is tried as an
                                            // entity id. Non-numeric ones are skipped silently, so
                                            // "liste 3 x 7" dumps entities 3 and 7.
                                            foreach (string idText in args.Skip(1))
                                            {
                                                if (int.TryParse(idText, out int entityId))
                                                {
                                                    DumpEntity(session.FindEntity(entityId));
                                                }
                                            }
                                            break;
                                        }
                                    case "delaney":
                                        // An optional seed is parsed with uint.Parse, which throws
                                        // on text that is not a valid non-negative number. Without
                                        // one, seed 0 is used.
                                        if (args.Length > 1)
                                        {
                                            Rendering.DelaunayTriangulation.RunSeededTest(uint.Parse(args[1]));
                                        }
                                        else
                                        {
                                            Rendering.DelaunayTriangulation.RunSeededTest(0u);
                                        }
                                        break;
                                    // Case order does not matter in a C# switch, so teleport below
                                    // is still reachable after default.
                                    default:
                                        break;
                                    case "teleport":
                                        {
                                            Scripting.GameSession session = GetCurrent().GetEntities().LastOrDefault();
                                            if (session == null)
                                            {
                                                continue;
                                            }
                                            // "teleport A B" moves A by the X/Y difference between
                                            // the two world positions, with Z zeroed. For A at
                                            // (1,2,5) and B at (4,6,0), the offset is (3,4,0) and
                                            // is added to A's Position2, so A's height is left
                                            // alone.
                                            if (args.Length == 3)
                                            {
                                                int sourceId = int.Parse(args[1]);
                                                int targetId = int.Parse(args[2]);
                                                Presentation.SceneNode source = session.FindEntity(sourceId) as Presentation.SceneNode;
                                                Presentation.SceneNode target = session.FindEntity(targetId) as Presentation.SceneNode;
                                                Vector3 offset = target.WorldPosition - source.WorldPosition;
                                                offset.Z = 0f;
                                                source.Position2 += offset;
                                            }
                                            else if (args.Length == 2)
                                            {
                                                int entityId = int.Parse(args[1]);
                                                Presentation.SceneNode node = session.FindEntity(entityId) as Presentation.SceneNode;
                                                GameContext.WriteLine("Press mouse left to exit");
                                                while (true)
                                                {
                                                    MouseState state = Mouse.GetState();
                                                    if (state.RightButton == ButtonState.Pressed)
                                                    {
                                                        // Waits until any earlier request has been cleared
                                                        // by FlushSyncLock before raising a new one, so two
                                                        // requests never overlap.
                                                        while (GameContext.syncRequested)
                                                        {
                                                            Thread.Sleep(16);
                                                        }
                                                        lock (GameContext.syncLock)
                                                        {
                                                            // syncReady is cleared before syncRequested is
                                                            // raised. The wait below can then end only when
                                                            // FlushSyncLock sets syncReady for this request, not
                                                            // on a leftover value.
                                                            GameContext.syncReady = false;
                                                            GameContext.syncRequested = true;
                                                            while (!GameContext.syncReady)
                                                            {
                                                                Thread.Sleep(16);
                                                            }
                                                            // The position change runs while this thread still
                                                            // holds syncLock. FlushSyncLock, having set
                                                            // syncReady, is held at its own lock until this
                                                            // block ends.
                                                            Vector2 screenPoint = GetCurrent().GetViewManager().NormalizeScreenPoint(state.X, state.Y);
                                                            // The normalized screen point is mapped to the -1..1
                                                            // range with Y flipped before unprojecting. For
                                                            // example, (0.25, 0.25) becomes (-0.5, 0.5). The
                                                            // node's world position is subtracted to get the
                                                            // move.
                                                            Vector3 offset = GetCurrent().GetViewManager().Camera.Unproject(new Vector2(screenPoint.X * 2f - 1f, 1f - screenPoint.Y * 2f)) - node.WorldPosition;
                                                            offset.Z = 0f;
                                                            node.Position2 += offset;
                                                        }
                                                    }
                                                    else if (state.LeftButton == ButtonState.Pressed)
                                                    {
                                                        break;
                                                    }
                                                    // The pause between mouse polls is repeatCount
                                                    // milliseconds.
                                                    Thread.Sleep(repeatCount);
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from a command, such as a missing argument or an
                            // unknown id, is printed and the loop carries on with the next poll.
                            GameContext.WriteLine(ex.ToString());
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Arguments have the form "prefix:value", split at the first colon: "f:1.5" gives a float,
        /// "i:3" an int, "s:abc" the text, and "e:12" the entity with id 12 in the given session.
        /// Without a colon, IndexOf returns -1 and Substring throws. Unknown prefixes return null.
        /// float.Parse and int.Parse use the current culture's number format.
        /// </summary>
        private static object ParseArgument(string argument, Scripting.GameSession session)
        {
            string prefix = argument.Substring(0, argument.IndexOf(":"));
            string value = argument.Substring(prefix.Length + 1);
            switch (prefix)
            {
                case "f":
                    return float.Parse(value);
                case "i":
                    return int.Parse(value);
                case "s":
                    return value;
                case "v":
                    {
                        // Removes the first and last characters, meant for brackets, before
                        // splitting on commas. "v:(1,2,3)" becomes "1,2,3" and then a Vector3. A
                        // part count other than 2, 3 or 4 returns null.
                        string[] parts = value.Substring(1, value.Length - 2).Split(',');
                        if (parts.Length == 2)
                        {
                            return new Vector2(float.Parse(parts[0]), float.Parse(parts[1]));
                        }
                        if (parts.Length == 3)
                        {
                            return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
                        }
                        if (parts.Length == 4)
                        {
                            return new Vector4(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]), float.Parse(parts[3]));
                        }
                        return null;
                    }
                case "vi":
                    {
                        string[] parts = value.Substring(1, value.Length - 2).Split(',');
                        // Expects two integers inside the surrounding characters, for example
                        // "vi:(3,4)". Parts beyond the second are ignored.
                        return new Discord.GridPoint2(int.Parse(parts[0]), int.Parse(parts[1]));
                    }
                case "e":
                    {
                        int entityId = int.Parse(value);
                        return session.FindEntity(entityId);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns at once when no session exists. Otherwise it resolves the entity and each
        /// argument against the newest session, the same one the console commands use.
        /// </summary>
        private static void ApplyCommand(int entityId, string command, string[] arguments)
        {
            Scripting.GameSession session = null;
            if ((session = GetCurrent().GetEntities().LastOrDefault()) == null)
            {
                return;
            }
            session.FindEntity(entityId);
            arguments.Select((string argument) => ParseArgument(argument, session));
        }

        /// <summary>
        /// Writes one tab-separated line per entity. It always has the entity id, then world and
        /// local X/Y for scene nodes, the parent's id and type name or NoParent, and the model name
        /// and render order for scene objects, for example
        /// "eid:7\tgPos:\t1.00\t2.00\tlPos:\t0.00\t0.00\tNoParent".
        /// </summary>
        private static void DumpEntity(Scripting.Context entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("eid:{0}", entity.EntityId));
            if (entity is Presentation.SceneNode node)
            {
                stringBuilder.Append(string.Format("\tgPos:\t{0:0.00}\t{1:0.00}", node.WorldPosition.X, node.WorldPosition.Y));
                stringBuilder.Append(string.Format("\tlPos:\t{0:0.00}\t{1:0.00}", node.Position2.X, node.Position2.Y));
                if (node.Parent is Scripting.Context parent)
                {
                    stringBuilder.Append(string.Format("\tpEid:\t{0}\t{1}", parent.EntityId, parent.GetType().Name));
                }
                else
                {
                    stringBuilder.Append("\tNoParent");
                }
            }
            if (entity is Components.SceneObject sceneObject)
            {
                stringBuilder.Append(string.Format("\tModel:\t{0}\t{1}", sceneObject.RenderState.Name, sceneObject.RenderState.GetMesh().GetRenderOrder()));
            }
            WriteLine(stringBuilder.ToString());
        }

        /// <summary>
        /// Reached through reflection from the console "list" command. Prints nothing when there is
        /// no session, otherwise one DumpEntity line per entity of type T in the newest session.
        /// </summary>
        private static void DumpEntities<T>() where T : Scripting.Context
        {
            Scripting.GameSession session = GetCurrent().GetEntities().LastOrDefault();
            if (session != null)
            {
                Log.Write("T List:", Log.LogLevel.Info);
                foreach (T entity in session.EnumerateOfType<T>())
                {
                    GameContext.DumpEntity(entity);
                }
            }
        }

        /// <summary>
        /// Builds a context with no graphics device or content manager. It is marked ready at once
        /// and is made current before the service slots are filled, so GetCurrent returns it from
        /// the next line on.
        /// </summary>
        public static GameContext CreateGame(bool withClockSync)
        {
            GameContext context = new GameContext(null, null);
            context.SetIsReady(true);
            context.MakeCurrent();
            context.SetWorldState(new Profiles.NullControllerManager());
            context.SetSettings(new Contracts.SavedSettings());
            context.SetScreenManager(new Profiles.GameScreen());
            context.SetUserSession(new Profiles.NullSoundManager());
            context.SetViewManager(new Profiles.FixedSizeScreen());
            context.SetLobby(new DebugOverlay());
            context.SetGameEvents(new Statistics.StatisticsRegistry());
            // The renderer here is built with a null graphics device, matching the null device
            // this context was constructed with.
            context.SetRenderer(new Statistics.IRenderer(null));
            context.SetMenuController(new Profiles.ProgressSaveData());
            // Without clock sync, GetReplayRecorder stays null for this context.
            if (withClockSync)
            {
                context.SetReplayRecorder(new Callbacks.ClockSync());
            }
            // The cast holds because the screen host was set to a GameScreen a few lines above.
            // Translations are loaded from its localized text after all services are in place.
            Strings.LoadTranslations((context.GetScreenManager() as Profiles.GameScreen).GetLocalizedText());
            return context;
        }

        /// <summary>
        /// Builds the context for a live game. It stays not ready and becomes current before
        /// Initialize runs. Without a host factory, the screen host is an AssetLibrary over the
        /// given content manager.
        /// </summary>
        public static GameContext CreateWithGame(Microsoft.Xna.Framework.Game game, GraphicsDevice graphicsDevice, ContentManager content, Func<ContentManager, Contracts.IGameHost> createHost = null)
        {
            GameContext context = new GameContext(graphicsDevice, content);
            context.SetIsReady(false);
            context.MakeCurrent();
            context.Game = game;
            if (createHost == null)
            {
                createHost = (ContentManager manager) => new Profiles.AssetLibrary(manager);
            }
            // Cheats are loaded before Initialize, so they are already present when the services
            // below are created.
            DebugOverlay.CheatMenu.LoadCheats();
            context.Initialize(createHost);
            return context;
        }

        private float scrollSpeed = 15f;
        private bool showNotifications = true;
        private bool showLeaderboard = true;
        private bool showChat = true;
        private bool showTooltips = true;
        private bool showScore = true;
        private bool showTimer = true;
        private bool showBadges = true;
        private bool showMenuHints = true;
        private bool showPlayerNames = true;
        private bool showWarnings = true;
        private bool showDebugOverlay = true;
        private bool showIntro = true;
        private float volume = -1f;
        private bool allowMods = true;
        private bool allowTrades = true;
        private bool showCredits = true;
        private bool showGrid = true;
        private bool showRoutes = true;
        private readonly List<Scripting.GameSession> entities = new List<Scripting.GameSession>();
        private float zoomLevel = 0.2f;
        private bool allowDrag = true;
        public bool AllowResize = true;
        internal int MaxPlayers = 1;
        internal float TickRate = 500f;

        /// <summary>
        /// Both factories call this and both then fill in the services themselves; the constructor
        /// only stores the device and content and captures the value the version checks use.
        /// </summary>
        private GameContext(GraphicsDevice graphicsDevice, ContentManager content)
        {
            SetGraphicsDevice(graphicsDevice);
            SetContent(content);
            today = Scripting.UtcDateFactory.UtcNow();
        }

        /// <summary>
        /// The order matters: progress and settings are loaded before any flag is copied from
        /// settings, and the screen host, renderer and view manager are created after the device
        /// and content stored by the constructor are available.
        /// </summary>
        private void Initialize(Func<ContentManager, Contracts.IGameHost> createHost)
        {
            SetGameEvents(new Statistics.StatisticsRegistry());
            SetMenuController(new Profiles.ProgressSaveData());
            GetMenuController().LoadProgress();
            SetSettings(new Contracts.SavedSettings());
            GetSettings().Load();
            // Saved keys map onto fields with different names, each with a default for a missing
            // key: "enableBot" feeds showChat, "hideTaskbar" feeds showFps, "hideSpeechbubbles"
            // feeds autoSave.
            SetShowChat(GetSettings().GetBool("enableBot", true));
            SetShowFps(GetSettings().GetBool("hideTaskbar", false));
            // The default text "-1" and a failed parse both leave volume at -1, the same value as
            // the field's own initializer.
            if (float.TryParse(GetSettings().GetSetting("replayfps", "-1"), out float result))
            {
                SetVolume(result);
            }
            SetAutoSave(GetSettings().GetBool("hideSpeechbubbles", false));
            // Stored as an int and cast straight to Difficulty, so any saved integer is accepted
            // without a range check.
            joinPolicy = (Difficulty)GetSettings().GetInt("PreventJoinOutsideOfShop", 0);
            hideSessionId = GetSettings().GetBool("HideSessionId", false);
            // A fresh random session id for every context built this way. NewSession can later
            // replace it with a chosen seed.
            SetSessionId(new Random().Next());
            SetLobby(new DebugOverlay());
            SetScreenManager(createHost(GetContent()));
            SetRenderer(new Statistics.IRenderer(GetGraphicsDevice()));
            SetViewManager(new Support.BlueprintRenderer(GetGraphicsDevice()));
            SetWorldState(new Callbacks.ControllerManager());
            SetUserSession(new Statistics.SoundManager());
            SetSaveManager(new Interop2.ISaveManager());
            SetReplayRecorder(new Callbacks.ClockSync());
            // Profiler statistics are reset last, after every service has been created.
            Statistics.GameApp.Profiler.Reset();
        }

        /// <summary>
        /// Replaces only the per-user state (statistics, progress, settings, save manager) and
        /// resumes the screen host. The renderer, view manager, sound manager and screen host stay
        /// as they are. It is not called by RaiseUserChanged.
        /// </summary>
        public void OnUserChange()
        {
            Console.WriteLine("GameContext.OnUserChange");
            SetGameEvents(new Statistics.StatisticsRegistry());
            // Both sort orders are reset on the registry of whichever context is current.
            GetCurrent().GetGameEvents().ResetAndGet(Statistics.SortOrder.Ascending);
            GetCurrent().GetGameEvents().ResetAndGet(Statistics.SortOrder.Descending);
            SetMenuController(new Profiles.ProgressSaveData());
            GetMenuController().LoadProgress();
            SetSettings(new Contracts.SavedSettings());
            GetSettings().Load();
            SetSaveManager(new Interop2.ISaveManager());
            GetScreenManager().Resume();
            Statistics.GameApp.Profiler.Reset();
        }

        public void MakeCurrent()
        {
            current = this;
        }

        public void RaiseUserChanged()
        {
            // Does nothing when no handler is attached, because of the null-conditional call.
            UserChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// A seed of 0 means "pick a random id"; any other value becomes the session id unchanged.
        /// Either way the screen host is reset afterwards.
        /// </summary>
        public void NewSession(int seed = 0)
        {
            if (seed == 0)
            {
                SetSessionId(new Random().Next());
            }
            else
            {
                SetSessionId(seed);
            }
            GetScreenManager().Reset();
        }

        /// <summary>
        /// Only the scheme and port change; the host stays the same. The choice follows the static
        /// UseHttps flag each time this is called. The GAME_SERVER_URL setting, when set, comes first.
        /// </summary>
        [SpecialName]
        public static string ServerUrl()
        {
            string configured = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (!string.IsNullOrEmpty(configured))
            {
                // Trailing slashes are removed, so a configured value ending in "/" or "//" is
                // returned without them.
                return configured.TrimEnd('/');
            }
            if (UseHttps)
            {
                return "https://game-server.example:8443";
            }
            return "http://game-server.example:8080";
        }

        /// <summary>
        /// The session id changes only in Initialize and NewSession. A context made by CreateGame
        /// keeps the default 0 until NewSession runs.
        /// </summary>
        [SpecialName]
        public int GetSessionId()
        {
            return sessionId;
        }

        [SpecialName]
        private void SetSessionId(int value)
        {
            sessionId = value;
        }

        [SpecialName]
        public Statistics.IRenderer GetRenderer()
        {
            return renderer;
        }

        /// <summary>
        /// Service setters are private. Services are replaced only by the two factories, Initialize
        /// and OnUserChange.
        /// </summary>
        [SpecialName]
        private void SetRenderer(Statistics.IRenderer value)
        {
            renderer = value;
        }

        [SpecialName]
        public Contracts.IGameHost GetScreenManager()
        {
            return screenManager;
        }

        [SpecialName]
        private void SetScreenManager(Contracts.IGameHost value)
        {
            screenManager = value;
        }

        [SpecialName]
        public bool GetIsReady()
        {
            return isReady;
        }

        [SpecialName]
        private void SetIsReady(bool value)
        {
            isReady = value;
        }

        [SpecialName]
        public Support.BlueprintRenderer GetViewManager()
        {
            return viewManager;
        }

        [SpecialName]
        private void SetViewManager(Support.BlueprintRenderer value)
        {
            viewManager = value;
        }

        [SpecialName]
        public Statistics.SoundManager GetUserSession()
        {
            return userSession;
        }

        [SpecialName]
        private void SetUserSession(Statistics.SoundManager value)
        {
            userSession = value;
        }

        [SpecialName]
        public Interop2.ISaveManager GetSaveManager()
        {
            return saveManager;
        }

        [SpecialName]
        private void SetSaveManager(Interop2.ISaveManager value)
        {
            saveManager = value;
        }

        [SpecialName]
        public GraphicsDevice GetGraphicsDevice()
        {
            return graphicsDevice;
        }

        [SpecialName]
        private void SetGraphicsDevice(GraphicsDevice value)
        {
            graphicsDevice = value;
        }

        [SpecialName]
        public ContentManager GetContent()
        {
            return content;
        }

        [SpecialName]
        private void SetContent(ContentManager value)
        {
            content = value;
        }

        [SpecialName]
        public Profiles.ProgressSaveData GetMenuController()
        {
            return menuController;
        }

        [SpecialName]
        private void SetMenuController(Profiles.ProgressSaveData value)
        {
            menuController = value;
        }

        [SpecialName]
        public DebugOverlay GetLobby()
        {
            return lobby;
        }

        [SpecialName]
        private void SetLobby(DebugOverlay value)
        {
            lobby = value;
        }

        [SpecialName]
        public Callbacks.ControllerManager GetWorldState()
        {
            return worldState;
        }

        [SpecialName]
        private void SetWorldState(Callbacks.ControllerManager value)
        {
            worldState = value;
        }

        [SpecialName]
        public Statistics.StatisticsRegistry GetGameEvents()
        {
            return gameEvents;
        }

        [SpecialName]
        private void SetGameEvents(Statistics.StatisticsRegistry value)
        {
            gameEvents = value;
        }

        [SpecialName]
        public Contracts.SavedSettings GetSettings()
        {
            return settings;
        }

        [SpecialName]
        private void SetSettings(Contracts.SavedSettings value)
        {
            settings = value;
        }

        [SpecialName]
        public Callbacks.ClockSync GetReplayRecorder()
        {
            return replayRecorder;
        }

        [SpecialName]
        private void SetReplayRecorder(Callbacks.ClockSync value)
        {
            replayRecorder = value;
        }

        /// <summary>
        /// From here on, most members are plain get/set pairs over the fields above. Of the setters
        /// in this class, only SetJoinPolicy and SetHideSessionId also write the value to saved
        /// settings.
        /// </summary>
        [SpecialName]
        public bool GetShowHud()
        {
            return showHud;
        }

        [SpecialName]
        public void SetShowHud(bool value)
        {
            showHud = value;
        }

        [SpecialName]
        public bool GetEnableChat()
        {
            return enableChat;
        }

        [SpecialName]
        public void SetEnableChat(bool value)
        {
            enableChat = value;
        }

        [SpecialName]
        public bool GetShowMinimap()
        {
            return showMinimap;
        }

        [SpecialName]
        public void SetShowMinimap(bool value)
        {
            showMinimap = value;
        }

        [SpecialName]
        public bool GetEnableSound()
        {
            return enableSound;
        }

        [SpecialName]
        public void SetEnableSound(bool value)
        {
            enableSound = value;
        }

        [SpecialName]
        public bool GetShowTutorial()
        {
            return showTutorial;
        }

        [SpecialName]
        public void SetShowTutorial(bool value)
        {
            showTutorial = value;
        }

        [SpecialName]
        public bool GetAllowPause()
        {
            return allowPause;
        }

        [SpecialName]
        public void SetAllowPause(bool value)
        {
            allowPause = value;
        }

        [SpecialName]
        public bool GetAlwaysFalse()
        {
            return false;
        }

        [SpecialName]
        public static bool GetIsEditorMode()
        {
            return isEditorMode;
        }

        [SpecialName]
        public static void SetIsEditorMode(bool value)
        {
            isEditorMode = value;
        }

        /// <summary>
        /// Returns the static editor-mode flag, shared by all contexts, not this instance's
        /// debugMode field.
        /// </summary>
        [SpecialName]
        public bool GetDebugModeFlag()
        {
            return GetIsEditorMode();
        }

        /// <summary>
        /// The notice shown when play is asked for where the game cannot start it (outside debug
        /// mode from the main menu).
        /// </summary>
        public void ShowPlayUnavailable()
        {
            // The dialog text comes from the localized strings. The close callback is empty, so
            // dismissing the dialog triggers nothing further.
            Statistics.MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.ThankYouForPlayingTheDemo), Strings.GetText(Strings.Instance.DemoMessage), delegate { }, false);
        }

        [SpecialName]
        public bool GetDebugMode()
        {
            return debugMode;
        }

        [SpecialName]
        public void SetDebugMode(bool value)
        {
            debugMode = value;
        }

        [SpecialName]
        public bool GetShowFps()
        {
            return showFps;
        }

        [SpecialName]
        public void SetShowFps(bool value)
        {
            showFps = value;
        }

        [SpecialName]
        public bool GetAutoSave()
        {
            return autoSave;
        }

        [SpecialName]
        public void SetAutoSave(bool value)
        {
            autoSave = value;
        }

        [SpecialName]
        public float GetScrollSpeed()
        {
            return scrollSpeed;
        }

        [SpecialName]
        public void SetScrollSpeed(float value)
        {
            scrollSpeed = value;
        }

        [SpecialName]
        public bool GetUseVsync()
        {
            return useVsync;
        }

        [SpecialName]
        public void SetUseVsync(bool value)
        {
            useVsync = value;
        }

        [SpecialName]
        public bool GetShowNotifications()
        {
            return showNotifications;
        }

        [SpecialName]
        public void SetShowNotifications(bool value)
        {
            showNotifications = value;
        }

        [SpecialName]
        public bool GetShowLeaderboard()
        {
            return showLeaderboard;
        }

        [SpecialName]
        public void SetShowLeaderboard(bool value)
        {
            showLeaderboard = value;
        }

        [SpecialName]
        public bool GetThemedMenuEnabled()
        {
            // Read from settings on every call, not cached, defaulting to true when the key is
            // missing. It needs settings to have been set, which both factories do.
            return GetSettings().GetBool("ThemedMenuEnabled", true);
        }

        [SpecialName]
        public bool GetIsNewVersion()
        {
            // Answers with the same window test as IsVersion2021Window.
            return IsVersion2021Window();
        }

        [SpecialName]
        public bool GetFullscreen()
        {
            return fullscreen;
        }

        [SpecialName]
        public void SetFullscreen(bool value)
        {
            fullscreen = value;
        }

        [SpecialName]
        public bool GetShowChat()
        {
            return showChat;
        }

        [SpecialName]
        public void SetShowChat(bool value)
        {
            showChat = value;
        }

        [SpecialName]
        public bool GetShowTooltips()
        {
            return showTooltips;
        }

        [SpecialName]
        public void SetShowTooltips(bool value)
        {
            showTooltips = value;
        }

        [SpecialName]
        public bool GetShowScore()
        {
            return showScore;
        }

        [SpecialName]
        public void SetShowScore(bool value)
        {
            showScore = value;
        }

        [SpecialName]
        public bool GetShowTimer()
        {
            return showTimer;
        }

        [SpecialName]
        public void SetShowTimer(bool value)
        {
            showTimer = value;
        }

        [SpecialName]
        public bool GetShowBadges()
        {
            return showBadges;
        }

        [SpecialName]
        public void SetShowBadges(bool value)
        {
            showBadges = value;
        }

        [SpecialName]
        public bool GetShowMenuHints()
        {
            return showMenuHints;
        }

        [SpecialName]
        public void SetShowMenuHints(bool value)
        {
            showMenuHints = value;
        }

        [SpecialName]
        public bool GetShowPlayerNames()
        {
            return showPlayerNames;
        }

        [SpecialName]
        public void SetShowPlayerNames(bool value)
        {
            showPlayerNames = value;
        }

        [SpecialName]
        public bool GetShowWarnings()
        {
            return showWarnings;
        }

        [SpecialName]
        public void SetShowWarnings(bool value)
        {
            showWarnings = value;
        }

        [SpecialName]
        public bool GetIsOfflineMode()
        {
            return isOfflineMode;
        }

        [SpecialName]
        public void SetIsOfflineMode(bool value)
        {
            isOfflineMode = value;
        }

        [SpecialName]
        public bool GetShowDebugOverlay()
        {
            return showDebugOverlay;
        }

        [SpecialName]
        public void SetShowDebugOverlay(bool value)
        {
            showDebugOverlay = value;
        }

        [SpecialName]
        public bool GetShowIntro()
        {
            return showIntro;
        }

        [SpecialName]
        public void SetShowIntro(bool value)
        {
            showIntro = value;
        }

        [SpecialName]
        public static bool GetAlwaysTrue()
        {
            return true;
        }

        [SpecialName]
        public Difficulty GetJoinPolicy()
        {
            return joinPolicy;
        }

        [SpecialName]
        public void SetJoinPolicy(Difficulty value)
        {
            joinPolicy = value;
            // Persists the new value under the same key Initialize reads, so the next Initialize
            // restores it.
            GetSettings().SetInt("PreventJoinOutsideOfShop", (int)value);
        }

        [SpecialName]
        public bool GetHideSessionId()
        {
            return hideSessionId;
        }

        [SpecialName]
        public void SetHideSessionId(bool value)
        {
            hideSessionId = value;
            // Persisted under "HideSessionId", the same key Initialize reads back.
            GetSettings().SetBool("HideSessionId", value);
        }

        [SpecialName]
        public float GetVolume()
        {
            return volume;
        }

        [SpecialName]
        public void SetVolume(float value)
        {
            // No clamping is applied. The value -1 is what Initialize leaves when "replayfps" is
            // missing or not a number.
            volume = value;
        }

        [SpecialName]
        public bool IsAfterVersion2021()
        {
            // && binds tighter than ||, so this is true when Bottom is at least 2021, or when
            // Right is 12 and Top is at least 18. For example, Bottom 2020, Right 12, Top 20 gives
            // true, and Bottom 2020, Right 11, Top 30 gives false.
            if (today.Bottom >= 2021 || today.Right == 12 && today.Top >= 18)
            {
                return true;
            }
            return false;
        }

        [SpecialName]
        public bool IsAfterVersion2022()
        {
            // Same shape as the check above, but with 2022 as the Bottom threshold; the Right/Top
            // branch is unchanged.
            if (today.Bottom >= 2022 || today.Right == 12 && today.Top >= 18)
            {
                return true;
            }
            return false;
        }

        [SpecialName]
        public bool IsAfterVersion2022Alt()
        {
            // Contains exactly the same test as IsAfterVersion2022, so the two always agree.
            if (today.Bottom >= 2022 || today.Right == 12 && today.Top >= 18)
            {
                return true;
            }
            return false;
        }

        [SpecialName]
        public bool GetAlwaysTrueAlt()
        {
            return true;
        }

        [SpecialName]
        public bool IsVersion2021Window()
        {
            // True when Right is 10 and Top is at least 18, or when Right is 11 and Top is below
            // 20. Bottom is not checked: Right 11, Top 19 gives true; Right 11, Top 20 gives
            // false; any other Right gives false.
            if (today.Right != 10 || today.Top < 18)
            {
                if (today.Right == 11)
                {
                    return today.Top < 20;
                }
                return false;
            }
            return true;
        }

        [SpecialName]
        public bool IsVersion2022Window()
        {
            // True when Right is 12 and Top is at least 18, or when Right is 1 and Top is at most
            // 18; note the inclusive bound here versus the exclusive one in the 2021 window.
            if (today.Right != 12 || today.Top < 18)
            {
                if (today.Right == 1)
                {
                    return today.Top <= 18;
                }
                return false;
            }
            return true;
        }

        [SpecialName]
        public bool GetAllowMods()
        {
            return allowMods;
        }

        [SpecialName]
        public void SetAllowMods(bool value)
        {
            allowMods = value;
        }

        [SpecialName]
        public bool GetAllowTrades()
        {
            return allowTrades;
        }

        [SpecialName]
        public void SetAllowTrades(bool value)
        {
            allowTrades = value;
        }

        [SpecialName]
        public bool GetShowCredits()
        {
            return showCredits;
        }

        [SpecialName]
        public void SetShowCredits(bool value)
        {
            showCredits = value;
        }

        [SpecialName]
        public bool GetLogEnabled()
        {
            return logEnabled;
        }

        [SpecialName]
        public void SetLogEnabled(bool value)
        {
            logEnabled = value;
        }

        [SpecialName]
        public bool GetShowGrid()
        {
            return showGrid;
        }

        [SpecialName]
        public void SetShowGrid(bool value)
        {
            showGrid = value;
        }

        [SpecialName]
        public static bool GetAllowRecording()
        {
            return allowRecording;
        }

        [SpecialName]
        public static void SetAllowRecording(bool value)
        {
            allowRecording = value;
        }

        [SpecialName]
        public bool GetShowCursor()
        {
            return showCursor;
        }

        [SpecialName]
        public void SetShowCursor(bool value)
        {
            showCursor = value;
        }

        [SpecialName]
        public bool GetShowRoutes()
        {
            return showRoutes;
        }

        [SpecialName]
        public void SetShowRoutes(bool value)
        {
            showRoutes = value;
        }

        [SpecialName]
        public Contracts.AnimationCache GetInputBindings()
        {
            return inputBindings;
        }

        [SpecialName]
        public bool GetEnableCheats()
        {
            return enableCheats;
        }

        [SpecialName]
        public void SetEnableCheats(bool value)
        {
            enableCheats = value;
        }

        [SpecialName]
        public List<Scripting.GameSession> GetEntities()
        {
            // Returns the live list, not a copy. Callers add and remove sessions through it, and
            // the console commands always act on its last element.
            return entities;
        }

        [SpecialName]
        public Contracts.Mode GetWindowHost()
        {
            return windowHost;
        }

        [SpecialName]
        public void SetWindowHost(Contracts.Mode value)
        {
            windowHost = value;
        }

        [SpecialName]
        public bool GetIsLoading()
        {
            return isLoading;
        }

        [SpecialName]
        internal void SetIsLoading(bool value)
        {
            isLoading = value;
        }

        [SpecialName]
        public bool GetIsPaused()
        {
            return isPaused;
        }

        [SpecialName]
        public void SetIsPaused(bool value)
        {
            isPaused = value;
        }

        [SpecialName]
        public static bool GetAllowInput()
        {
            return allowInput;
        }

        [SpecialName]
        public static void SetAllowInput(bool value)
        {
            allowInput = value;
        }

        [SpecialName]
        public static bool GetUseDebugCamera()
        {
            return useDebugCamera;
        }

        [SpecialName]
        public static void SetUseDebugCamera(bool value)
        {
            useDebugCamera = value;
        }

        [SpecialName]
        public static bool GetUseLocalSave()
        {
            return useLocalSave;
        }

        [SpecialName]
        public static void SetUseLocalSave(bool value)
        {
            useLocalSave = value;
        }

        [SpecialName]
        public static bool GetRequireLogin()
        {
            return requireLogin;
        }

        [SpecialName]
        public static void SetRequireLogin(bool value)
        {
            requireLogin = value;
        }

        [SpecialName]
        public static string GetServerRegion()
        {
            return serverRegion;
        }

        [SpecialName]
        public static void SetServerRegion(string value)
        {
            serverRegion = value;
        }

        [SpecialName]
        public float GetZoomLevel()
        {
            return zoomLevel;
        }

        [SpecialName]
        public void SetZoomLevel(float value)
        {
            zoomLevel = value;
        }

        [SpecialName]
        public int GetPriority()
        {
            return priority;
        }

        [SpecialName]
        internal void SetPriority(int value)
        {
            priority = value;
        }

        [SpecialName]
        public bool GetAllowDrag()
        {
            return allowDrag;
        }

        [SpecialName]
        public void SetAllowDrag(bool value)
        {
            allowDrag = value;
        }

        /// <summary>
        /// The other half of the console teleport handshake. When a request is pending, it signals
        /// readiness, then blocks on the empty lock until the console thread has finished its move
        /// and released syncLock. Only then does it clear the request so a new one can start.
        /// Without a pending request it returns at once.
        /// </summary>
        internal static void FlushSyncLock()
        {
            if (syncRequested)
            {
                syncReady = true;
                // The lock body is empty: acquiring the lock is only a way to wait until the
                // console thread's move is done.
                lock (syncLock)
                {
                }
                // Cleared after the lock is obtained, which is what lets the console thread's wait
                // for the previous request end.
                syncRequested = false;
            }
        }
    }
}
