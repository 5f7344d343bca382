/*
 * Runs one train level: it owns the TrackMap, a MessagePump that produces map parts, a day
 * countdown that releases and then starts the trains, and the music, weather and statistics that
 * follow the first train. Subclasses supply units, entities, the base camera value, player counts
 * and the part type to accept. The constructor builds the timers and links the map, and Initialize
 * then creates one Sender per synced field; setters that change such a field call Remove on its
 * Sender. Each frame, Apply runs UpdateFrame on the local authority and OnFrame everywhere, while
 * Prepare handles music, presence and countdown displays. Map parts go from QueueAction into the
 * pump, through CollectPendingPart into pendingParts, and out through TryAdvanceMapPart onto the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using c;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Screens;
using Statistics;
using Support;
using GameSession = Protocols.GameSession;
using TileMap = Screens.TileMap;

namespace Effects
{
    /// <summary>
    /// Base for concrete levels. It is a Context whose Senders are built in Initialize from getter
    /// and setter lambdas over this class's fields, so Initialize must have run before any setter
    /// that calls Remove on a Sender.
    /// </summary>
    public abstract class LevelBase : Context, IMovement, Scripting.IUpdatable, IRenderContext
    {
        /// <summary>
        /// Produces the parts that QueueAction enqueues. TryDequeue hands back finished parts, and
        /// LastFrame is pointed at the newest map part before each collection.
        /// </summary>
        protected MessagePump ActionQueue;

        /// <summary>
        /// DateTime ticks taken when StartGame ran. TimeStore reads and writes it through
        /// GetStartTicks and SetStartTicks.
        /// </summary>
        private long startTicks;

        private bool isLive;

        /// <summary>
        /// Whether a replay of this level may be exported; LoadOptions copies it into the save and
        /// replay header.
        /// </summary>
        public bool IsReplayable = true;

        private int tick;

        protected Sender MapStore;

        protected Sender ValueStore;

        protected Sender ModeStore;

        protected Sender TimerStore;

        protected Sender TerrainStore;

        protected Sender ActionStore;

        protected Sender StepStore;

        protected Sender PlayerStore;

        protected Sender TimeStore;

        protected Sender CountStore;

        protected Sender PausedStore;

        protected Sender TickStore;

        protected MusicTheme CurrentMusic;

        protected MusicTheme QueuedMusic;

        protected Binding CurrentSky;

        protected SoundCue Precipitation;

        private ModelAsset modelAsset;

        /// <summary>
        /// Parts already taken out of ActionQueue that are still waiting for TryAdvanceMapPart or
        /// FindJob. CollectPendingPart adds at most one per call, and ClearJobs empties the list.
        /// </summary>
        private List<Rendering.LevelBase> pendingParts = new List<Rendering.LevelBase>();

        /// <summary>
        /// Level progress value. Zero means not set yet, and UpdateTimers fills it from
        /// GetBaseValue on the first call.
        /// </summary>
        private float progress;

        /// <summary>
        /// Countdown before the trains start. UpdateFrame starts it once the checkpoint and goal
        /// are inactive, and on expiry it starts every train and stops itself.
        /// </summary>
        protected Countdown DayTimer;

        /// <summary>
        /// Set once the day countdown has been started or seen running, so the start branch in
        /// UpdateFrame runs at most once until something clears it.
        /// </summary>
        protected bool WeatherTriggered;

        protected EntityFilter<Tool> Effects;

        protected SaveCode GameMode;

        public TrackMap Map;

        protected CellRules.RuleHandler StatsContext;

        /// <summary>
        /// Weather state last seen from the object renderer. UpdateMusic compares against it and
        /// reacts only when it changes.
        /// </summary>
        private Choice currentWeather = Choice.Option3;

        protected Kind Biome;

        /// <summary>
        /// Timer that, once it expires, moves the sky to Binding.Option1 and stops the
        /// precipitation sound. UpdateMusic restarts it whenever the weather becomes
        /// Choice.Option3.
        /// </summary>
        private Countdown weatherTimer = new Countdown(22f, Priority.Low, null, false);

        private const float StatisticsInterval = 5f;

        /// <summary>
        /// Runs out every 5 seconds; on expiry UpdateFrame restarts it and adds 5 to the time
        /// statistic for the first train's location.
        /// </summary>
        private Countdown statisticsTimer = new Countdown(5f, Priority.Low, null, false);

        protected WagonKind AnalyticsId;

        private int actionCounter;

        protected ToolbarPanel ActiveLayer;

        protected TextWidget Board;

        protected Sender BoardStore;

        protected TutorialStep Checkpoint;

        protected BotIntroduction Goal;

        /// <summary>
        /// Set and read only through SetIsFinished and GetIsFinished; nothing else in this class
        /// reads it.
        /// </summary>
        private bool isFinished;

        private byte[] screenshot;

        private const int ReservedSlots = 3;

        /// <summary>
        /// Once set by CaptureScreenshot(true), no further screenshot requests are sent for this
        /// level.
        /// </summary>
        private bool screenshotLocked;

        private bool isGameOver;

        /// <summary>
        /// Number of map parts already reported through OnPartAdded, so each part index is reported
        /// once.
        /// </summary>
        private int processedPartCount;

        private Contracts.Mode difficulty;

        protected int ActionIndex;

        /// <summary>
        /// Kept across TryAdvance calls so that FileStorage is switched on once when waiting starts
        /// and off once when a part arrives.
        /// </summary>
        private bool waitingForParts;

        public abstract Worker SpawnUnit(int column, int row, Controller controller);
        public abstract GameEngine.GameMode GetGameMode();
        public abstract int GetPlayerCount();
        public abstract int GetTeamCount();
        public abstract Train CreateEntity(Vector3 position, SceneObject target);
        public abstract bool HasFinished();
        protected abstract float GetBaseValue();
        public abstract Type GetUnitType();

        public long GetStartTicks()
        {
            return this.startTicks;
        }

        private void SetStartTicks(long value)
        {
            this.startTicks = value;
        }

        public bool GetIsLive()
        {
            return this.isLive;
        }

        protected void SetIsLive(bool value)
        {
            this.isLive = value;
        }

        public int GetTick()
        {
            return this.tick;
        }

        /// <summary>
        /// Writing the tick also calls Remove on TickStore; TickStore is created in Initialize, so
        /// this must not run before it.
        /// </summary>
        public void SetTick(int value)
        {
            this.tick = value;
            this.TickStore.Remove(this);
        }

        /// <summary>
        /// Length in seconds of the day countdown outside BotsOnly mode. The constructor calls this
        /// virtual method, so an override runs before the subclass constructor body and must not
        /// depend on fields that body sets.
        /// </summary>
        protected virtual float GetDefaultDelay()
        {
            return 15f;
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        public SaveCode GetModeSetting()
        {
            return this.GameMode;
        }

        public Kind GetBiome()
        {
            return this.Biome;
        }

        /// <summary>
        /// Gives the entity this level's biome as its layer and places it in the map node at the
        /// given tile.
        /// </summary>
        public void PlaceEntity(SceneObject entity, int column, int row)
        {
            entity.SetLayer(this.Biome);
            this.Map.GetTileWorldPos(column, row);
            this.Map.PlaceNode(entity, column, row, false);
        }

        public int GetActionCount()
        {
            return this.actionCounter;
        }

        public virtual void OnUpdate()
        {
        }

        protected int GetActionCounter()
        {
            return this.actionCounter;
        }

        /// <summary>
        /// Changes the counter and calls Remove on StepStore only when the value differs, so
        /// setting the same number twice has no effect on the Sender.
        /// </summary>
        protected void SetActionCounter(int value)
        {
            if (value != this.actionCounter)
            {
                this.actionCounter = value;
                this.StepStore.Remove(this);
            }
        }

        /// <summary>
        /// Returns 0 when trainIndex has no track, e.g. index 1 on a map with one track; otherwise
        /// the score of that track.
        /// </summary>
        public int GetScore(int trainIndex = 0)
        {
            if (this.Map.Tracks.Count <= trainIndex)
            {
                return 0;
            }
            return LevelBase.ComputeScore(this.Map, this.Map.Tracks[trainIndex]);
        }

        /// <summary>
        /// Rounds the head's X minus the map's active level, plus 0.6. For example, a head at X
        /// 10.2 and an active level of 3 give 7.8, which rounds to 8. Math.Round rounds halves to
        /// even, so 6.9 + 0.6 = 7.5 gives 8 but 5.9 + 0.6 = 6.5 gives 6.
        /// </summary>
        public static int ComputeScore(TrackMap map, Train train)
        {
            return (int)Math.Round((double)(train.GetHeadPosition().X - map.GetActiveLevel() + 0.6f));
        }

        public override void Reset()
        {
            base.Reset();
            // ActionQueue may be null here, so the null-conditional call skips stopping it in that
            // case.
            this.ActionQueue?.Stop();
        }

        /// <summary>
        /// Moves the worker to the tile's world position. An uncontrolled worker whose id equals
        /// AssetLibrary.LevelCount has its state machine and controller switched on. The worker
        /// becomes a child of this level only when the level is Managed.
        /// </summary>
        protected void PlaceUnit(Worker worker, int column, int row)
        {
            ((SceneNode)worker).Position2 = this.Map.GetTileWorldPos(column, row);
            if (worker.GetAssignedController() == null && worker.GetWorkerId() == AssetLibrary.LevelCount)
            {
                worker.stateMachine.SetActive(true);
                worker.SetControllerActive(true);
            }
            if (this.Managed)
            {
                base.AddChild(worker);
            }
        }

        public void OnPrepare()
        {
        }

        /// <summary>
        /// Hands the controller to the first active worker that has none and registers it with
        /// GameSession. Returns false when every worker already has a controller or is inactive.
        /// </summary>
        public bool TryPlaceUnit(Controller controller)
        {
            foreach (Worker worker in this.Map.GetUnits())
            {
                if (worker.GetAssignedController() == null && ((Context)worker).IsActive)
                {
                    worker.SetAssignedController(controller);
                    GameSession.AssignWorker(worker);
                    return true;
                }
            }
            return false;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The Map setter also points the new map's TrackLocator at this level's CreateEntity,
            // as the constructor does, so a map replaced through the Sender still creates
            // entities. FindById resolves the referenced context.
            this.MapStore = NetSerializers.CreateSender<TrackMap>(Priority.High, level => (level as LevelBase).Map, (level, map) =>
            {
                (level as LevelBase).Map = map;
                map.TrackLocator = new Func<Vector3, SceneObject, Train>((level as LevelBase).CreateEntity);
            }, new Func<int, Context>(this.FindById));
            this.ValueStore = LqFactory.Create<float>(Priority.High, level => (level as LevelBase).progress, (level, value) => (level as LevelBase).progress = value);
            // Setting the mode goes through ApplySaveCode so the difficulty is updated along with
            // the SaveCode.
            this.ModeStore = LqFactory.Create<SaveCode>(Priority.High, level => (level as LevelBase).GameMode, new ItemHandler<SaveCode>(this.ApplySaveCode));
            // Reuses the DayTimer's own sampler, so the constructor's DayTimer must exist before
            // Initialize runs.
            this.TimerStore = this.DayTimer.Sampler;
            // The biome is sent as a byte and cast back to Kind in the setter, which goes through
            // SetBiome.
            this.TerrainStore = LqFactory.Create<byte>(Priority.High, level => (byte)(level as LevelBase).Biome, (level, value) => (level as LevelBase).SetBiome((Kind)value));
            this.StepStore = LqFactory.Create<int>(Priority.High, level => (level as LevelBase).GetActionCounter(), (level, value) => (level as LevelBase).SetActionCounter(value));
            this.BoardStore = NetSerializers.CreateSender<TextWidget>(Priority.High, level => (level as LevelBase).Board, (level, value) => (level as LevelBase).Board = value, new Func<int, Context>(this.FindById));
            this.PlayerStore = NetSerializers.CreateSender<ToolbarPanel>(Priority.High, level => (level as LevelBase).ActiveLayer, (level, value) => (level as LevelBase).ActiveLayer = value, new Func<int, Context>(this.FindById));
            this.TimeStore = LqFactory.Create<long>(Priority.High, level => (level as LevelBase).GetStartTicks(), (level, value) => (level as LevelBase).SetStartTicks(value));
            this.PausedStore = LqFactory.Create<bool>(Priority.High, level => (level as LevelBase).GetIsLive(), (level, value) => (level as LevelBase).SetIsLive(value));
            this.TickStore = LqFactory.Create<int>(Priority.High, level => (level as LevelBase).GetTick(), (level, value) => (level as LevelBase).SetTick(value));
            this.CountStore = LqFactory.Create<int>(Priority.High, level => (level as LevelBase).ActionIndex, (level, value) => (level as LevelBase).ActionIndex = value);
            // Sends the biome set in the constructor right away; the other fields are pushed as
            // their setters run.
            this.TerrainStore.Remove(this);
        }

        public LevelBase(TrackMap map, SaveCode saveCode)
        : base(Switch.On)
        {
            // A BotsOnly game gets a one-second day countdown; any other mode, including a null
            // saveCode, gets GetDefaultDelay (15 seconds unless overridden).
            if (saveCode != null && saveCode.GetGameMode() == GameEngine.GameMode.BotsOnly)
            {
                this.DayTimer = new Countdown(1f, Priority.High, null, false);
            }
            else
            {
                this.DayTimer = new Countdown(this.GetDefaultDelay(), Priority.High, null, false);
            }
            this.GameMode = saveCode;
            this.Map = map;
            this.StatsContext = new CellRules.RuleHandler(CellRules.SetDefaults);
            this.Biome = Kind.Option1;
            if (map != null)
            {
                map.TrackLocator = new Func<Vector3, SceneObject, Train>(this.CreateEntity);
            }
            if (saveCode != null)
            {
                // Difficulty stays at its default when there is no saveCode; QueueAction stamps it
                // onto every job.
                this.SetDifficulty(saveCode.GetVariant());
            }
            this.weatherTimer.Start();
            this.weatherTimer.Reset(true);
            this.ActionQueue = new MessagePump();
            // Registers the SaveCode as the lobby's current level, even when it is null.
            GameContext.GetCurrent().GetLobby().CurrentLevel = saveCode;
            this.statisticsTimer.Start();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Effects lists the Tool entities of this level. TryAdvanceMapPart searches it for a
            // Breakable when it builds a MoveTargetSelector.
            this.Effects = this.CreateFilter<Tool>(false);
        }

        protected override void AttachChildren(bool isStarting)
        {
            base.AttachChildren(isStarting);
            // Only on starting: creates the toolbar panel and a label, puts the label into the
            // panel and also adds both as children. Each assignment is followed by Remove on the
            // matching Sender.
            if (isStarting)
            {
                this.ActiveLayer = new ToolbarPanel();
                this.PlayerStore.Remove(this);
                this.Board = new PlainLabel();
                this.ActiveLayer.AddItem(this.Board);
                base.AddChild(this.ActiveLayer);
                base.AddChild(this.Board);
                this.BoardStore.Remove(this);
            }
        }

        public bool GetIsFinished()
        {
            return this.isFinished;
        }

        public void SetIsFinished(bool value)
        {
            this.isFinished = value;
        }

        /// <summary>
        /// Blocks the calling thread for up to 30 waits of 100 ms (about 3 seconds) until
        /// OnScreenshotCaptured has stored data. After that it caches and returns an empty array,
        /// so later calls return at once.
        /// </summary>
        public byte[] GetScreenshot()
        {
            for (int attempt = 0; attempt < 30; attempt++)
            {
                if (this.screenshot != null)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            if (this.screenshot == null)
            {
                this.screenshot = LevelBase.EmptyScreenshot;
            }
            return this.screenshot;
        }

        /// <summary>
        /// Requests a 480×270 capture at a 16:9 ratio (1.7777778). Passing true locks the
        /// screenshot, so later calls send no request; the result arrives in OnScreenshotCaptured.
        /// </summary>
        protected virtual void CaptureScreenshot(bool lockAfterCapture)
        {
            if (!this.screenshotLocked)
            {
                if (lockAfterCapture)
                {
                    this.screenshotLocked = true;
                }
                GameContext.GetCurrent().GetViewManager().RequestScreenshot(new Action<byte[]>(this.OnScreenshotCaptured), 480, 270, 1.7777778f);
            }
        }

        public virtual bool IsAutoPlay()
        {
            return false;
        }

        public bool GetIsGameOver()
        {
            return this.isGameOver;
        }

        public void SetIsGameOver(bool value)
        {
            this.isGameOver = value;
        }

        /// <summary>
        /// Deactivates the map when there is one; always returns true.
        /// </summary>
        public virtual bool EndTurn()
        {
            if (this.Map != null)
            {
                this.Map.SetIsActive(false);
            }
            return true;
        }

        /// <summary>
        /// Unpauses the pump, loads the renderer for this mode, then sets start time, live flag and
        /// action counter to zero. Start time and live flag are each followed by Remove on their
        /// Sender. Always returns true.
        /// </summary>
        public virtual bool StartGame(EntityManager entities, int seed, bool live)
        {
            MessagePump.Paused = false;
            GameContext.GetCurrent().GetViewManager().ObjectRenderer.Load(this.GetModeSetting(), true);
            this.SetStartTicks(DateTime.Now.Ticks);
            this.TimeStore.Remove(this);
            this.SetIsLive(live);
            this.PausedStore.Remove(this);
            this.SetActionCounter(0);
            return true;
        }

        protected virtual void OnActionChanged(int index)
        {
        }

        /// <summary>
        /// Places a Rock, a Breakable and a Barrel at columns 2, 1 and 0 of row 8 (5 − 3, 5 − 4, 5
        /// − 5).
        /// </summary>
        protected virtual void SpawnInitialUnits()
        {
            int column = 5;
            this.PlaceEntity(new Gameplay.Rock(), column - 3, 8);
            this.PlaceEntity(new Breakable(), column - 4, 8);
            this.PlaceEntity(new Barrel(), column - 5, 8);
        }

        protected virtual void OnPartAdded(int index)
        {
        }

        protected virtual bool CanLogStatistics()
        {
            return true;
        }

        /// <summary>
        /// Runs only on the local authority through Apply, and does nothing without a map. Order
        /// per frame: day countdown, part collection, camera, distance statistics, new-part
        /// callbacks, help input, then timed location statistics.
        /// </summary>
        protected virtual void UpdateFrame(UpdateContext context)
        {
            if (this.Map == null)
            {
                return;
            }
            int score;
            // The countdown starts once: there must be at least one track, no earlier trigger, a
            // non-null Checkpoint that is inactive, and a Goal that is absent or inactive. Trains
            // only release brakes here; they start running when the countdown expires.
            if (this.Map.Tracks.Count > 0 && !this.WeatherTriggered && !this.DayTimer.IsRunning && this.Checkpoint != null && !this.Checkpoint.IsActive && (this.Goal == null || !this.Goal.IsActive))
            {
                this.WeatherTriggered = true;
                this.DayTimer.Start();
                foreach (Train train in this.Map.Tracks)
                {
                    train.ReleaseBrakes();
                }
            }
            else if (this.DayTimer.IsExpired)
            {
                foreach (Train train in this.Map.Tracks)
                {
                    train.StartRunning();
                }
                this.DayTimer.Stop();
            }
            else if (this.DayTimer.IsRunning)
            {
                this.WeatherTriggered = true;
                this.DayTimer.ApplyState(context);
            }
            // LastFrame is pointed at the newest map part before a pending part is collected;
            // Enumerable.Last throws when the map has no parts.
            this.ActionQueue.LastFrame = Enumerable.Last<TileMap>(this.Map.GetMapParts());
            this.CollectPendingPart();
            this.UpdateTimers();
            // Score is the first train's score for one player, the better of the first two for two
            // players, and 0 for any other count.
            score = 0;
            if (this.GetPlayerCount() == 1)
            {
                score = this.GetScore(0);
            }
            else if (this.GetPlayerCount() == 2)
            {
                score = Math.Max(this.GetScore(0), this.GetScore(1));
            }
            // The current distance is sent only when it differs from the stored value, but the
            // overall maximum is scheduled every frame that CanLogStatistics allows.
            if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.CurrentDistance) != score)
            {
                StatisticsUpdate.Schedule(this, StatisticsType.CurrentDistance, StatisticsCategory.Set, (float)score, null, null);
            }
            if (this.CanLogStatistics())
            {
                StatisticsUpdate.Schedule(this, StatisticsType.MaxDistance, StatisticsCategory.Max, (float)score, null, null);
            }
            if (this.GetModeSetting() != null)
            {
                // Each variant has its own best-distance statistic, scheduled only when the score
                // beats the stored value; variants without a case record nothing here.
                switch (this.GetModeSetting().GetVariant())
                {
                    case Contracts.Mode.Option0:
                        if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.MaxDistanceEasy) < score)
                        {
                            StatisticsUpdate.Schedule(this, StatisticsType.MaxDistanceEasy, StatisticsCategory.Max, (float)score, null, null);
                        }
                        break;
                    case Contracts.Mode.Option1:
                        if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.MaxDistanceMedium) < score)
                        {
                            StatisticsUpdate.Schedule(this, StatisticsType.MaxDistanceMedium, StatisticsCategory.Max, (float)score, null, null);
                        }
                        break;
                    case Contracts.Mode.Option2:
                        if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.MaxDistanceHard) < score)
                        {
                            StatisticsUpdate.Schedule(this, StatisticsType.MaxDistanceHard, StatisticsCategory.Max, (float)score, null, null);
                        }
                        break;
                    case Contracts.Mode.Option4:
                        if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.MaxDistanceExtreme) < score)
                        {
                            StatisticsUpdate.Schedule(this, StatisticsType.MaxDistanceExtreme, StatisticsCategory.Max, (float)score, null, null);
                        }
                        break;
                    case Contracts.Mode.Option3:
                        if (GameContext.GetCurrent().GetMenuController().GetStatisticValue(StatisticsType.MaxDistanceKids) < score)
                        {
                            StatisticsUpdate.Schedule(this, StatisticsType.MaxDistanceKids, StatisticsCategory.Max, (float)score, null, null);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Reports every part added since the last frame. For example, with 3 processed and 5
            // parts present, OnPartAdded gets 3 and 4, and the count becomes 5.
            if (this.Map.GetMapParts().GetCount() > this.processedPartCount)
            {
                for (int index = this.processedPartCount; index < this.Map.GetMapParts().GetCount(); ++index)
                {
                    this.OnPartAdded(index);
                }
                this.processedPartCount = this.Map.GetMapParts().GetCount();
            }
            // Help opens only when chat is enabled and the Help and Cheat buttons are pressed
            // together.
            if (GameContext.GetCurrent().GetEnableChat() && GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.Help | ControllerState.Button.Cheat, false, false, null))
            {
                this.ShowHelp();
            }
            this.statisticsTimer.ApplyState(context);
            if (this.statisticsTimer.IsExpired)
            {
                this.statisticsTimer.Start();
                if (context.Input.Tracks.Count > 0)
                {
                    // Adds 5 seconds to the first train's location statistic: TimeInShop inside
                    // the zoom area, otherwise one per train class; a class without a case leaves
                    // StatisticsType.None.
                    StatisticsType statisticsType = StatisticsType.None;
                    if (GameContext.GetCurrent().GetViewManager().IsInZoomArea(context.Input.Tracks[0].GetHeadPosition()))
                    {
                        statisticsType = StatisticsType.TimeInShop;
                    }
                    else
                    {
                        switch (context.Input.Tracks[0].GetTrainClass())
                        {
                            case Kind.Option1:
                                statisticsType = StatisticsType.TimeInGrass;
                                break;
                            case Kind.Option2:
                                statisticsType = StatisticsType.TimeInDesert;
                                break;
                            case Kind.Option3:
                                statisticsType = StatisticsType.TimeInWinter;
                                break;
                            case Kind.Option4:
                                statisticsType = StatisticsType.TimeInLava;
                                break;
                            case Kind.Option5:
                                statisticsType = StatisticsType.TimeInSpace;
                                break;
                            case Kind.Option6:
                                statisticsType = StatisticsType.TimeInUnderwater;
                                break;
                            case Kind.Option7:
                                statisticsType = StatisticsType.TimeInMars;
                                break;
                            default:
                                break;
                        }
                    }
                    StatisticsUpdate.Schedule(this, statisticsType, StatisticsCategory.Add, 5f, null, null);
                }
            }
        }

        protected virtual void OnFrame(UpdateContext context)
        {
        }

        /// <summary>
        /// UpdateFrame, which drives timers and statistics, runs only where this instance is the
        /// local authority; OnFrame runs on every instance.
        /// </summary>
        public void Apply(UpdateContext context)
        {
            if (this.IsLocalAuthority)
            {
                this.UpdateFrame(context);
            }
            this.OnFrame(context);
        }

        /// <summary>
        /// Space music is always allowed; any other theme only while the day countdown is not
        /// running.
        /// </summary>
        protected virtual bool IsMusicAllowed(MusicTheme theme)
        {
            if (theme == MusicTheme.Space)
            {
                return true;
            }
            return !this.DayTimer.IsRunning;
        }

        /// <summary>
        /// The theme is picked at a point on the camera's X at half the ground height there: shop
        /// inside the zoom area, else by the first train's class. An atmosphere stinger plays when
        /// the theme changes, and music restarts when it stopped or the queued theme differs.
        /// Weather and day state then decide the sky state.
        /// </summary>
        protected virtual void UpdateMusic(UpdateContext context)
        {
            float cameraX = GameContext.GetCurrent().GetViewManager().Camera.GetOffsetX();
            Vector3 focus = new Vector3(cameraX, context.Input.GetHeightAtX(cameraX) / 2f, 0f);
            // Stays Default when no train exists and the focus is outside the zoom area.
            MusicTheme theme = MusicTheme.Default;
            if (GameContext.GetCurrent().GetViewManager().IsInZoomArea(focus))
            {
                theme = MusicTheme.Shop;
            }
            else if (context.Input.Tracks.Count > 0)
            {
                switch (context.Input.Tracks[0].GetTrainClass())
                {
                    case Kind.Option1:
                        theme = MusicTheme.InGame;
                        break;
                    case Kind.Option2:
                        theme = MusicTheme.Desert;
                        break;
                    case Kind.Option3:
                        theme = MusicTheme.Winter;
                        break;
                    case Kind.Option5:
                        theme = MusicTheme.Space;
                        break;
                    case Kind.Option4:
                        theme = MusicTheme.Lava;
                        break;
                    case Kind.Option7:
                        theme = MusicTheme.Mars;
                        break;
                    case Kind.Option8:
                        theme = MusicTheme.Credits;
                        break;
                    case Kind.Option6:
                        theme = MusicTheme.Underwater;
                        break;
                    default:
                        break;
                }
            }
            // Themes without a stinger case (Default, Space, Shop and Idle) switch the atmosphere
            // off.
            if (this.CurrentMusic != theme)
            {
                this.CurrentMusic = theme;
                switch (this.CurrentMusic)
                {
                    case MusicTheme.InGame:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_ingame_atm");
                        break;
                    case MusicTheme.Winter:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_winter_atm");
                        break;
                    case MusicTheme.Lava:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_lava_atm");
                        break;
                    case MusicTheme.Desert:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_desert_atm");
                        break;
                    case MusicTheme.Mars:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_mars_atm");
                        break;
                    case MusicTheme.Credits:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_credits_atm");
                        break;
                    case MusicTheme.Underwater:
                        GameContext.GetCurrent().GetUserSession().PlayStinger("music_underwater_atm");
                        break;
                    default:
                        GameContext.GetCurrent().GetUserSession().SetAtmospherePlaying(false);
                        break;
                }
            }
            if (!this.IsMusicAllowed(theme))
            {
                GameContext.GetCurrent().GetUserSession().SetMusicPlaying(true);
            }
            else if (!GameContext.GetCurrent().GetUserSession().IsMusicPlaying() || this.QueuedMusic != theme)
            {
                this.QueuedMusic = theme;
                switch (this.QueuedMusic)
                {
                    case MusicTheme.InGame:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_ingame");
                        break;
                    case MusicTheme.Winter:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_winter");
                        break;
                    case MusicTheme.Lava:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_lava");
                        break;
                    case MusicTheme.Desert:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_desert");
                        break;
                    case MusicTheme.Space:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_space");
                        break;
                    case MusicTheme.Mars:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_mars");
                        break;
                    case MusicTheme.Credits:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_credits");
                        break;
                    case MusicTheme.Underwater:
                        GameContext.GetCurrent().GetUserSession().PlayMusic("music_underwater");
                        break;
                    case MusicTheme.Shop:
                        // Shop music has its own tracks for the settings Kind.Option3 and
                        // Kind.Option4 and uses the plain shop track otherwise.
                        if (GameplayScreen.CurrentSetting() == Kind.Option3)
                        {
                            GameContext.GetCurrent().GetUserSession().PlayMusic("music_shop_winter");
                        }
                        else if (GameplayScreen.CurrentSetting() == Kind.Option4)
                        {
                            GameContext.GetCurrent().GetUserSession().PlayMusic("music_shop_lava");
                        }
                        else
                        {
                            GameContext.GetCurrent().GetUserSession().PlayMusic("music_shop");
                        }
                        break;
                    default:
                        break;
                }
            }
            Choice weather = GameContext.GetCurrent().GetViewManager().ObjectRenderer.GetState();
            // Binding.Option0 means no change this frame; only another value is passed on to
            // SetMusicState.
            Binding sky = Binding.Option0;
            if (this.weatherTimer.IsExpired)
            {
                sky = Binding.Option1;
                this.weatherTimer.Stop();
                GameContext.GetCurrent().GetUserSession().StopSound(this.Precipitation);
            }
            else
            {
                this.weatherTimer.ApplyState(context);
            }
            // Reacts only to a change of renderer weather. Choice.Option3 restarts the weather
            // timer; Choice.Option0 starts the rain sound and keeps its cue for later StopSound
            // calls; the other cases stop that sound and pick a sky state.
            if (weather != this.currentWeather)
            {
                this.currentWeather = weather;
                switch (weather)
                {
                    case Choice.Option3:
                        this.weatherTimer.Start();
                        break;
                    case Choice.Option2:
                        sky = Binding.Option3;
                        GameContext.GetCurrent().GetUserSession().StopSound(this.Precipitation);
                        break;
                    case Choice.Option0:
                        sky = Binding.Option3;
                        SoundCue? rain = GameContext.GetCurrent().GetUserSession().PlaySoundByName("atm_rain", null, this.Biome, null);
                        if (rain.HasValue)
                        {
                            this.Precipitation = rain.Value;
                        }
                        break;
                    case Choice.Option1:
                        sky = Binding.Option2;
                        GameContext.GetCurrent().GetUserSession().StopSound(this.Precipitation);
                        break;
                    case Choice.Option4:
                        sky = Binding.Option3;
                        GameContext.GetCurrent().GetUserSession().StopSound(this.Precipitation);
                        break;
                    default:
                        break;
                }
            }
            // At night a neutral or Option1 result becomes Binding.Option4, unless the sky already
            // is Option4. By day a current Option4 sky is moved back to Option1. States set by a
            // weather change are left alone.
            if (!GameContext.GetCurrent().GetViewManager().ObjectRenderer.IsDaytime())
            {
                if (this.CurrentSky != Binding.Option4)
                {
                    if (sky == Binding.Option0 || sky == Binding.Option1)
                    {
                        sky = Binding.Option4;
                    }
                }
            }
            if (GameContext.GetCurrent().GetViewManager().ObjectRenderer.IsDaytime())
            {
                if (this.CurrentSky == Binding.Option4)
                {
                    if (sky == Binding.Option0 || sky == Binding.Option1)
                    {
                        sky = Binding.Option1;
                    }
                }
            }
            // The sky state is sent with a 3-second value only when it is not the no-change value
            // and differs from the current sky.
            if (sky != Binding.Option0)
            {
                if (sky != this.CurrentSky)
                {
                    this.CurrentSky = sky;
                    GameContext.GetCurrent().GetUserSession().SetMusicState(sky, 3f);
                }
            }
        }

        public virtual bool CanContinue()
        {
            return false;
        }

        /// <summary>
        /// Returns a per-player base minus 0.03. For example, 2 players give 0.0775 − 0.03 =
        /// 0.0475; a count outside 1 to 4 gives −0.03.
        /// </summary>
        protected virtual float GetDelayFor(int playerCount)
        {
            float delay = 0f;
            switch (playerCount)
            {
                case 1:
                    delay = 0.065f;
                    break;
                case 2:
                    delay = 0.0775f;
                    break;
                case 3:
                    delay = 0.1f;
                    break;
                case 4:
                    delay = 0.12f;
                    break;
                default:
                    break;
            }
            delay -= 0.03f;
            return delay;
        }

        /// <summary>
        /// Replay local time while the replay recorder is synced, else 0.
        /// </summary>
        protected float GetWeatherTime()
        {
            if (GameContext.GetCurrent().GetReplayRecorder().Synced)
            {
                return (float)GameContext.GetCurrent().GetReplayRecorder().LocalTime;
            }
            return 0f;
        }

        /// <summary>
        /// Camera X follows GetBaseValue every call. Progress is filled in only while it is zero,
        /// and ValueStore is told of that change.
        /// </summary>
        public void UpdateTimers()
        {
            if (this.progress == 0f)
            {
                this.progress = this.GetBaseValue();
                this.ValueStore.Remove(this);
            }
            // With chat enabled, the debug overlay's offset (V/B keys) is added to the camera's x
            // position.
            if (GameContext.GetCurrent().GetEnableChat())
            {
                GameContext.GetCurrent().GetViewManager().Camera.MoveX(this.GetBaseValue() + GameContext.GetCurrent().GetLobby().ZoomLevel());
            }
            else
            {
                GameContext.GetCurrent().GetViewManager().Camera.MoveX(this.GetBaseValue());
            }
        }

        public float GetProgress()
        {
            return this.progress;
        }

        protected virtual Rendering.LevelBase ProcessJob(Rendering.LevelBase part)
        {
            return part;
        }

        /// <summary>
        /// Acts only on entities with no parent link. If the node at the entity's position is the
        /// entity itself, it moves to a free tile found from the first unit's position, with the
        /// search passed 10; the map must have at least one unit. If another node is there,
        /// CanPlaceOnPart is called with that node.
        /// </summary>
        protected void ResolveCollision(SceneObject entity)
        {
            if (!entity.HasParentLink)
            {
                SceneObject occupant = this.Map.GetNodeForPlacement(entity.Position2, true, true, null);
                if (occupant == entity)
                {
                    Vector3 origin = ((SceneNode)this.Map.GetUnits()[0]).Position2;
                    GridPoint2 freeTile;
                    if (this.Map.TryFindFreeTile(origin, entity, out freeTile, 10, null))
                    {
                        origin = this.Map.GetTileCenter(freeTile);
                        entity.Position2 = origin;
                    }
                }
                else
                {
                    if (entity != null)
                    {
                        this.Map.CanPlaceOnPart(occupant, entity.Position2, true, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// OnActionChanged gets the index before the increment; for example, ActionIndex 4 reports
        /// 4 and leaves 5. The job then takes the stats handler, biome and difficulty current at
        /// this moment before it is enqueued.
        /// </summary>
        public void QueueAction(Generator job)
        {
            this.OnActionChanged(this.ActionIndex++);
            job.Filter = this.StatsContext;
            job.Kind = this.Biome;
            job.Style = this.difficulty;
            this.ActionQueue.Enqueue(job);
        }

        /// <summary>
        /// Returns the first pending part that is a TPart without removing it, or null.
        /// </summary>
        public TPart FindJob<TPart>() where TPart : Rendering.LevelBase
        {
            foreach (Rendering.LevelBase part in this.pendingParts)
            {
                TPart match = part as TPart;
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves at most one finished part from the pump into pendingParts per call.
        /// </summary>
        private void CollectPendingPart()
        {
            Rendering.LevelBase part;
            if (this.ActionQueue.HasPending() && this.ActionQueue.TryDequeue(out part))
            {
                this.pendingParts.Add(part);
            }
        }

        protected void ClearJobs()
        {
            this.pendingParts.Clear();
        }

        /// <summary>
        /// Accepts only a pending part whose runtime type is exactly GetUnitType(); subclasses of
        /// it do not match. Returns false when none is waiting, otherwise appends the processed
        /// part as a new map part and returns true.
        /// </summary>
        protected bool TryAdvanceMapPart()
        {
            Type unitType = this.GetUnitType();
            Rendering.LevelBase part = this.pendingParts.FirstOrDefault(pending => pending.GetType() == unitType);
            if (part == null)
            {
                return false;
            }
            this.pendingParts.Remove(part);
            // Null when the map has no parts yet; the new part then starts at X 0.
            TileMap previous = this.Map.GetMapParts().PeekLast();
            part = this.ProcessJob(part);
            if (part.IsTerminal())
            {
                // A terminal part chains onto the part before the last one: it takes the last
                // part's place and its highlighted tiles, so the last part is removed and reset
                // (the highlighted tiles stay).
                previous = this.Map.GetMapParts()[this.Map.GetMapParts().GetCount() - 2];
                TileMap removed = this.Map.GetMapParts().RemoveLast();
                Log.Write(string.Format("Deleted mapPart with XOFFset {0}", removed.OffsetX), Log.LogLevel.Info);
                removed.ResetAll(true);
            }
            // The new part starts at the right edge of the one before it; for example, a previous
            // part at offset 40 with width 20 places it at 60.
            int offsetX = 0;
            if (previous != null)
            {
                offsetX = previous.OffsetX + previous.GetWidth();
            }
            TileMap mapPart = new TileMap(offsetX, part, previous, part.GetSpawnRadius());
            mapPart.UpdateTiles();
            this.ActionQueue.LastFrame = mapPart;
            this.Map.AddMapPart(mapPart);
            // For terrain type Kind.Option5, the selector is added only when no tile is an
            // EmptyTile; finding one returns true at once and skips the selector.
            if (mapPart.GetTerrainType() == Kind.Option5)
            {
                WorldObject[,] tiles = mapPart.tiles;
                int lastX = tiles.GetUpperBound(0);
                int lastY = tiles.GetUpperBound(1);
                for (int x = tiles.GetLowerBound(0); x <= lastX; x++)
                {
                    for (int y = tiles.GetLowerBound(1); y <= lastY; y++)
                    {
                        if (tiles[x, y] is EmptyTile)
                        {
                            return true;
                        }
                    }
                }
                // Looked up lazily: the EnergyShield child of the first Breakable among the
                // Effects tools, or null when there is none.
                Func<EnergyShield> shieldSource = () =>
                {
                    Tool effect = this.Effects.Items.FirstOrDefault(candidate => candidate is Breakable);
                    if (effect != null)
                    {
                        return effect.FindChild<EnergyShield>();
                    }
                    return null;
                };
                base.AddChild(new MoveTargetSelector(mapPart, shieldSource, new Loader()));
            }
            return true;
        }

        /// <summary>
        /// Blocks until a matching part is accepted, collecting, ticking the screen and sleeping
        /// 100 ms between tries. FileStorage is enabled on the first failed try and disabled again
        /// only if it was enabled.
        /// </summary>
        public void WaitForMapParts()
        {
            bool busy = false;
            MessagePump.Paused = false;
            while (!this.TryAdvanceMapPart())
            {
                this.CollectPendingPart();
                GameApp.TickScreen();
                Thread.Sleep(100);
                if (!busy)
                {
                    busy = true;
                    GameApp.FileStorage.SetEnabled(true);
                }
            }
            if (busy)
            {
                GameApp.FileStorage.SetEnabled(false);
            }
        }

        /// <summary>
        /// Non-blocking form of WaitForMapParts: one attempt per call. waitingForParts enables
        /// FileStorage once on the first failure and disables it on the next success.
        /// </summary>
        public bool TryAdvance()
        {
            if (!this.TryAdvanceMapPart())
            {
                this.CollectPendingPart();
                if (!this.waitingForParts)
                {
                    this.waitingForParts = true;
                    GameApp.FileStorage.SetEnabled(true);
                }
                return false;
            }
            if (this.waitingForParts)
            {
                GameApp.FileStorage.SetEnabled(false);
                this.waitingForParts = false;
            }
            return true;
        }

        /// <summary>
        /// Right edge of the last map part (offset plus width, or 0 with no parts) plus the pump's
        /// PendingBytes. For example, a last part at 60 with width 20 and 5 pending gives 85.
        /// </summary>
        protected int GetTotalOffset()
        {
            TileMap last = this.Map.GetMapParts().PeekLast();
            return (last != null ? last.OffsetX : 0) + (last?.GetWidth() ?? 0) + this.ActionQueue.PendingBytes;
        }

        /// <summary>
        /// Changing the biome calls Remove on TerrainStore; QueueAction stamps it onto later jobs.
        /// </summary>
        protected void SetBiome(Kind biome)
        {
            this.Biome = biome;
            this.TerrainStore.Remove(this);
        }

        protected void SetDifficulty(Contracts.Mode mode)
        {
            this.difficulty = mode;
        }

        protected void SetStatsKey(CellRules.RuleHandler handler)
        {
            this.StatsContext = handler;
        }

        public virtual void ShowHelp()
        {
        }

        /// <summary>
        /// Runs every frame before drawing: music and sky, presence (skipped on remote instances),
        /// each tender's countdown and the background tint of the first train's class.
        /// </summary>
        public virtual void Prepare(UpdateContext context)
        {
            this.UpdateMusic(context);
            if (!this.IsRemote())
            {
                GameApp.Profiler?.UpdatePresence(this.AnalyticsId, context.Input.GetUnits().Count, this.GetModeSetting(), this.GetAnalyticsCount(), string.Empty);
            }
            // Rescales the countdown so only its last part counts. For example, a delay of 15 with
            // an animation length of 3 gives a share of 0.8; an elapsed fraction of 0.9 becomes
            // (0.9 − 0.8) / 0.2 = 0.5, and any fraction under 0.8 comes out negative.
            float countdownShare = (this.GetDefaultDelay() - AnimationData.FrameCounts[AnimationData.Type.Countdown]) / this.GetDefaultDelay();
            float fraction = this.DayTimer.GetElapsedFraction() - countdownShare;
            fraction = fraction / (1f - countdownShare);
            ObjectLookup.ForEach<Train, float>(context.Input.Tracks, (train, scale) => train.GetTender()?.UpdateCountdown(scale), fraction);
            if (context.Input.Tracks.Count > 0)
            {
                GameContext.GetCurrent().GetViewManager().BackgroundColor = BiomeExtensions.GetTint(context.Input.Tracks[0].GetTrainClass());
            }
        }

        protected virtual int GetAnalyticsCount()
        {
            return this.GetActionCounter();
        }

        /// <summary>
        /// Workers with an active state machine count as bots, all others as players. In BotsOnly
        /// mode a slot is open while there are fewer than 4 bots; otherwise only when exactly one
        /// player and no bot are present. The mode setting must not be null.
        /// </summary>
        public virtual bool HasOpenSlots(TrackMap map)
        {
            int players = 0;
            int bots = 0;
            foreach (Worker worker in map.GetUnits())
            {
                if (worker.stateMachine.IsActive())
                {
                    bots++;
                }
                else
                {
                    players++;
                }
            }
            if (this.GetModeSetting().GetGameMode() == GameEngine.GameMode.BotsOnly)
            {
                return bots < 4;
            }
            return players == 1 && bots == 0;
        }

        /// <summary>
        /// BotsOnly mode always allows placement; otherwise the map must hold exactly one player
        /// and at most one bot, counted as in HasOpenSlots.
        /// </summary>
        public virtual bool CanPlaceUnit(Worker worker, TrackMap map)
        {
            if (this.GetModeSetting().GetGameMode() == GameEngine.GameMode.BotsOnly)
            {
                return true;
            }
            int players = 0;
            int bots = 0;
            foreach (Worker unit in map.GetUnits())
            {
                if (unit.stateMachine.IsActive())
                {
                    bots++;
                }
                else
                {
                    players++;
                }
            }
            return players == 1 && bots <= 1;
        }

        public virtual void OnUnitPlaced(Worker worker)
        {
            worker.TryTakeItem(this.Map, true);
        }

        private static readonly byte[] EmptyScreenshot = new byte[0];

        /// <summary>
        /// Setter used by ModeStore: stores the SaveCode on the level, then sets the difficulty
        /// from this instance's GameMode variant.
        /// </summary>
        private void ApplySaveCode(Context level, SaveCode saveCode)
        {
            ((LevelBase)level).GameMode = saveCode;
            ((LevelBase)level).SetDifficulty(this.GameMode.GetVariant());
        }

        /// <summary>
        /// A null capture is stored as the empty array, so GetScreenshot stops waiting either way.
        /// </summary>
        private void OnScreenshotCaptured(byte[] data)
        {
            byte[] captured = data ?? LevelBase.EmptyScreenshot;
            this.screenshot = captured;
        }

        /// <summary>
        /// Themes chosen by UpdateMusic and held in CurrentMusic and QueuedMusic; each drives a
        /// stinger and a music track by case.
        /// </summary>
        public enum MusicTheme : int
        {
            Default = 0,
            InGame = 1,
            Winter = 2,
            Desert = 3,
            Lava = 4,
            Space = 5,
            Shop = 6,
            Idle = 7,
            Mars = 8,
            Credits = 9,
            Underwater = 10
        }
    }
}
