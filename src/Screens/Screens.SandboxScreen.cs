/*
 * Runs a single-player sandbox level in which one train (Board2) rolls along generated track
 * toward a target track piece (the cursor), and each arrival either ends the run or builds the
 * next stretch of map. StartGame builds the opening area over several calls, then UpdateFrame
 * drives a phase machine: Idle, then Pursuing, then Completing (when the cursor is still linked to
 * rail) or Building, then Resetting, then back to Idle. Map work is queued as generator jobs,
 * GetUnitType picks the level type each phase expects, and ProcessJob adjusts each finished level.
 * Synced fields each have a Sender built in Initialize and pushed in Serialize, and the setters
 * call the matching sender's Remove after a change. Camera zoom is set through SetFocus from the
 * charge and cooldown timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Support;
using Contracts;
using Protocols;
using Statistics;
using Rendering;
using Discord;
using Profiles;
using Effects;
using Presentation;
using Components;
using Entities;
using Game.Terrain;
using Gameplay;
using Wagons;
using Callbacks;
using Scripting;
using Layout;
using Microsoft.Xna.Framework;

namespace Screens
{
	/// <summary>
	/// Reports one player and no teams, and hands out its single train from CreateEntity whatever
	/// position or source is passed.
	/// </summary>
	internal class SandboxScreen : Effects.LevelBase
	{
		/// <summary>
		/// Width given to the Voronoi, parallel and flag-layer generators, and the right edge the
		/// end chunk is aligned to: a 3-wide end chunk gets Overlay.X 35 - 3 = 32.
		/// </summary>
		public const int TotalCapacity = 35;

		protected WagonKind ActiveTheme;

		/// <summary>
		/// Same length as the literal given to the approach and charge timers below.
		/// </summary>
		private const float BlendDuration = 1.5f;

		/// <summary>
		/// Same length as the literal given to the cooldown timer below.
		/// </summary>
		private const float CooldownDuration = 4f;

		/// <summary>
		/// Started in Pursuing once the cursor is removed or the train head comes within 4 units of
		/// it. Its expiry, while the cursor is near, ends the pursuit, and music is held back while
		/// it runs.
		/// </summary>
		private Countdown approachTimer = new Countdown(1.5f, Priority.Low, null, false);

		/// <summary>
		/// Its elapsed or remaining fraction sets camera focus in UpdateCamera. In Completing it
		/// must expire before the cooldown may start, and in Building/Built the cursor only
		/// advances once it has stopped or expired.
		/// </summary>
		private Countdown chargeTimer = new Countdown(1.5f, Priority.Low, null, false);

		/// <summary>
		/// Runs only while every worker waits in a station zone after the charge expired. Its
		/// elapsed fraction fades the station hint in, and its expiry starts the next map or
		/// returns to the lobby.
		/// </summary>
		private Countdown cooldownTimer = new Countdown(4f, Priority.Low, null, false);

		/// <summary>
		/// The eight pieces BuildStartChunk lays at columns 0..7 of the start chunk. The last of
		/// them becomes the cursor, the first is where workers spawn, and all but the last become
		/// train cars in StartGame.
		/// </summary>
		private List<TrackPiece> startTracks = new List<TrackPiece>();

		/// <summary>
		/// Starts as Option1 and follows the train class after a theme change. It is applied to the
		/// end chunk's character and to the node under each new cursor.
		/// </summary>
		private Kind skin = Kind.Option1;

		/// <summary>
		/// Synced as a byte, so PhaseKind's declaration order fixes the values sent.
		/// </summary>
		private PhaseKind phase = PhaseKind.Idle;

		/// <summary>
		/// Door, Trap and Gate are recreated by PlaceObjects whenever they are null or removed,
		/// then dropped near the train head.
		/// </summary>
		protected Breakable Door;

		protected Gameplay.Rock Trap;

		protected Barrel Gate;

		/// <summary>
		/// The 11x5 opening chunk. QueueBiomeMap reuses it as the first chunk of the biome map, and
		/// only builds it if it is still null.
		/// </summary>
		private ControlBase startChunk;

		/// <summary>
		/// BuildEndChunks pushes the content at column 1, row 2 of each end chunk it builds.
		/// AdvanceCursor pops the newest entry as the next cursor, and Stack.Pop throws on an empty
		/// stack.
		/// </summary>
		private Stack<TrackPiece> pendingTracks = new Stack<TrackPiece>();

		/// <summary>
		/// The remote setter in Initialize also runs ConfigureBoard, so a train received over the
		/// wire gets the same flags as one made by CreateBoard.
		/// </summary>
		protected Train Board2;

		/// <summary>
		/// UniformGenerator size for the opening level. StartGame sets the active level to 14 + 8 =
		/// 22.
		/// </summary>
		private const int StartSize = 14;

		/// <summary>
		/// The track piece the train is heading for. SetFocus also centres the zoom on it whenever
		/// it is set.
		/// </summary>
		private TrackPiece cursor;

		/// <summary>
		/// True when the train class differed from Biome at the moment the next map was started.
		/// Synced by FlagNotifier and cleared every Idle frame.
		/// </summary>
		private bool themeChanged;

		/// <summary>
		/// Keeps PlaceObjects to one run per cycle. It is cleared on every Pursuing frame.
		/// </summary>
		private bool objectsPlaced;

		/// <summary>
		/// Set while Completing, so that Building/Built clears old objects through ResetObjects
		/// rather than only placing them.
		/// </summary>
		private bool needsCleanup;

		/// <summary>
		/// The sink taken by the last ActionKind.None run, handed to the Rebuild generator that
		/// Resetting queues right after it.
		/// </summary>
		private SaveCode.SeedSink seedSink;

		/// <summary>
		/// Opening level with its overlay at (3, 0). Its Track pieces are linked into the train's
		/// first cars in StartGame, and UniformMap jobs place it.
		/// </summary>
		private TrackLevel trackLevel;

		/// <summary>
		/// Progress through StartGame's steps 0..3, kept across calls so each call resumes where
		/// the last one stopped.
		/// </summary>
		private int startStep;

		/// <summary>
		/// Set when a new map part is expected. It is cleared once WaitForMapParts has run, or on
		/// any frame where TryAdvanceMapPart succeeds.
		/// </summary>
		private bool isActive;

		/// <summary>
		/// Set when the first biome map hands Preparing over to Built.
		/// </summary>
		private bool firstBuildPending;

		/// <summary>
		/// Modal "generating map" panel, closed on the first Building/Built frame after it opens.
		/// </summary>
		private OptInPanel loadingPanel;

		/// <summary>
		/// One-shot guard for the map-part rebuild in Prepare.
		/// </summary>
		private bool mapPartsRefreshed;

		/// <summary>
		/// Station placed at the character beside the cursor. Its continue and lobby zones decide
		/// when the next map starts.
		/// </summary>
		private Station evaluator;

		/// <summary>
		/// Created only in AttachChildren with started true, and pointed at the train by
		/// CreateBoard.
		/// </summary>
		private SpeedGauge navigator;

		/// <summary>
		/// This sender and the others below are built in Initialize. Object references go through
		/// FindById, and enums go as bytes.
		/// </summary>
		protected Sender DoorNotifier;

		protected Sender GateNotifier;

		protected Sender TrapNotifier;

		protected Sender EvaluatorNotifier;

		protected Sender PhaseNotifier;

		protected Sender CursorNotifier;

		protected Sender ChargeTimerNotifier;

		protected Sender CooldownNotifier;

		protected Sender SkinNotifier;

		protected Sender ActiveNotifier;

		protected Sender BoardNotifier;

		protected Sender ToolNotifier;

		protected Sender FlagNotifier;

		protected Sender NavigatorNotifier;

		/// <summary>
		/// Pushes the screen's own senders, then the base-class stores and Slot, in the order
		/// listed.
		/// </summary>
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(DoorNotifier, GateNotifier, TrapNotifier, EvaluatorNotifier, PhaseNotifier, CursorNotifier, ChargeTimerNotifier, CooldownNotifier, SkinNotifier, ActiveNotifier, BoardNotifier, ToolNotifier, FlagNotifier, NavigatorNotifier, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
		}

		private bool GetIsActive()
		{
			return isActive;
		}

		/// <summary>
		/// Notifies only on a real change. SetCursor and SetPhase notify every time they are
		/// called.
		/// </summary>
		private void SetIsActive(bool value)
		{
			if (value != isActive)
			{
				isActive = value;
				ActiveNotifier.Remove(this);
			}
		}

		public Station GetEvaluator()
		{
			return evaluator;
		}

		private TrackPiece GetCursor()
		{
			return cursor;
		}

		private void SetCursor(TrackPiece value)
		{
			cursor = value;
			CursorNotifier.Remove(this);
		}

		private PhaseKind GetPhase()
		{
			return phase;
		}

		private void SetPhase(PhaseKind value)
		{
			phase = value;
			PhaseNotifier.Remove(this);
		}

		public override int GetPlayerCount()
		{
			return 1;
		}

		public override int GetTeamCount()
		{
			return 0;
		}

		/// <summary>
		/// base.Initialize runs first. Both timers share their existing Sampler instead of getting
		/// a new sender.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			DoorNotifier = NetSerializers.CreateSender<Breakable>(Priority.High, entity => (entity as SandboxScreen).Door, (entity, value) => (entity as SandboxScreen).Door = value, FindById);
			TrapNotifier = NetSerializers.CreateSender<Gameplay.Rock>(Priority.High, entity => (entity as SandboxScreen).Trap, (entity, value) => (entity as SandboxScreen).Trap = value, FindById);
			GateNotifier = NetSerializers.CreateSender<Barrel>(Priority.High, entity => (entity as SandboxScreen).Gate, (entity, value) => (entity as SandboxScreen).Gate = value, FindById);
			ChargeTimerNotifier = chargeTimer.Sampler;
			CursorNotifier = NetSerializers.CreateSender<TrackPiece>(Priority.High, entity => (entity as SandboxScreen).cursor, (entity, value) => (entity as SandboxScreen).cursor = value, FindById);
			PhaseNotifier = LqFactory.Create<byte>(Priority.High, entity => (byte)(entity as SandboxScreen).phase, delegate(Context entity, byte value)
			{
				(entity as SandboxScreen).phase = (PhaseKind)value;
			});
			CooldownNotifier = cooldownTimer.Sampler;
			EvaluatorNotifier = NetSerializers.CreateSender<Station>(Priority.High, entity => (entity as SandboxScreen).evaluator, (entity, value) => (entity as SandboxScreen).evaluator = value, FindById);
			SkinNotifier = LqFactory.Create<byte>(Priority.High, entity => (byte)(entity as SandboxScreen).skin, delegate(Context entity, byte value)
			{
				(entity as SandboxScreen).skin = (Kind)value;
			});
			ActiveNotifier = LqFactory.Create<bool>(Priority.High, entity => (entity as SandboxScreen).isActive, delegate(Context entity, bool value)
			{
				(entity as SandboxScreen).isActive = value;
			});
			ToolNotifier = LqFactory.Create<SaveCode.SeedSink>(Priority.High, entity => (entity as SandboxScreen).seedSink, delegate(Context entity, SaveCode.SeedSink value)
			{
				(entity as SandboxScreen).seedSink = value;
			});
			FlagNotifier = LqFactory.Create<bool>(Priority.High, entity => (entity as SandboxScreen).themeChanged, delegate(Context entity, bool value)
			{
				(entity as SandboxScreen).themeChanged = value;
			});
			NavigatorNotifier = NetSerializers.CreateSender<SpeedGauge>(Priority.High, entity => (entity as SandboxScreen).navigator, (entity, value) => (entity as SandboxScreen).navigator = value, FindById);
			BoardNotifier = NetSerializers.CreateSender<Train>(Priority.High, entity => (entity as SandboxScreen).Board2, delegate(Context entity, Train value)
			{
				(entity as SandboxScreen).Board2 = value;
				(entity as SandboxScreen).ConfigureBoard();
			}, FindById);
		}

		public SandboxScreen(TrackMap map, SaveCode saveCode)
			: base(map, saveCode)
		{
			ActiveTheme = WagonKind.Endless2;
		}

		/// <summary>
		/// A WeightedGrid is enabled. When exactly two map parts exist, each EmptyTile in it
		/// becomes a TerrainTile of the current Biome. A UniformMap gets the opening track level
		/// placed into it.
		/// </summary>
		protected override Rendering.LevelBase ProcessJob(Rendering.LevelBase level)
		{
			if (ObjectLookup.TryCast<WeightedGrid, Rendering.LevelBase>(level, out var grid))
			{
				grid.Enabled = true;
				if (Map.GetMapParts().GetCount() == 2)
				{
					for (int i = 0; i < grid.GetColumns(); i++)
					{
						for (int j = 0; j < grid.GetRows(); j++)
						{
							if (grid.GetTiles()[i, j] is EmptyTile)
							{
								grid.GetTiles()[i, j] = new TerrainTile(Biome, new GridPoint2(i, j), false);
							}
						}
					}
				}
			}
			if (ObjectLookup.TryCast<UniformGenerator.UniformMap, Rendering.LevelBase>(level, out var uniformMap))
			{
				uniformMap.PlaceChunk(trackLevel, false);
			}
			return level;
		}

		/// <summary>
		/// CreateBoard dereferences navigator, so this has to have run with started true before
		/// StartGame reaches step 3.
		/// </summary>
		protected override void AttachChildren(bool started)
		{
			base.AttachChildren(started);
			if (started)
			{
				navigator = new SpeedGauge(GetModeSetting().GetVariant());
				AddChild(navigator);
				ActiveLayer.AddItem(navigator);
			}
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.Sandbox;
		}

		/// <summary>
		/// Returns true only on the call that finishes step 3. Step 0 waits for the base start to
		/// succeed, step 1 queues the opening generator, step 2 waits for TryAdvance, and step 3
		/// builds the station and train and links the track. A step that can't finish leaves
		/// startStep unchanged, so the next call retries it. With replays enabled it always returns
		/// false.
		/// </summary>
		public override bool StartGame(EntityManager entities, int slot, bool resume)
		{
			MessagePump.Paused = false;
			if (GameContext.EnableReplays)
			{
				return false;
			}
			if (startStep == 0 && base.StartGame(entities, slot, resume))
			{
				startStep++;
			}
			if (startStep == 1)
			{
				// Full zoom while the opening is prepared: SetFocus(1) gives ZoomLevel 60.
				SetFocus(1f);
				SetPhase(PhaseKind.Preparing);
				UniformGenerator generator = new UniformGenerator(Kind.Option1, 20);
				trackLevel = new TrackLevel();
				trackLevel.Overlay.X = (Scalar)3;
				trackLevel.Overlay.Y = (Scalar)0;
				generator.Size = StartSize;
				Map.SetActiveLevel(generator.Size + 8);
				QueueAction(generator);
				startStep++;
			}
			if (startStep == 2 && TryAdvance())
			{
				startStep++;
			}
			if (startStep == 3)
			{
				// The newest map part is suppressed both before and after WaitForMapParts.
				Map.GetMapParts().Last().Suppressed = true;
				evaluator = new Station();
				EvaluatorNotifier.Remove(this);
				AddChild(evaluator);
				CreateBoard();
				QueueStartLayer();
				WaitForMapParts();
				Map.GetMapParts().Last().Suppressed = true;
				// Each LinkTracks(a, b) joins a to the piece appended just before it, and then a
				// is appended. The cars run Track3, 2, 1, 0, then 5 through 11.
				trackLevel.Track3.ConnectEnds(TrackPiece.Direction.Left, TrackPiece.Direction.Right);
				Board2.TryAppendCar(trackLevel.Track3, true, false);
				Map.LinkTracks(trackLevel.Track2, trackLevel.Track3);
				Board2.TryAppendCar(trackLevel.Track2, true, false);
				Map.LinkTracks(trackLevel.Track1, trackLevel.Track2);
				Board2.TryAppendCar(trackLevel.Track1, true, false);
				Map.LinkTracks(trackLevel.Track0, trackLevel.Track1);
				Board2.TryAppendCar(trackLevel.Track0, true, false);
				Map.LinkTracks(trackLevel.Track5, trackLevel.Track0);
				Board2.TryAppendCar(trackLevel.Track5, true, false);
				Map.LinkTracks(trackLevel.Track6, trackLevel.Track5);
				Board2.TryAppendCar(trackLevel.Track6, true, false);
				Map.LinkTracks(trackLevel.Track7, trackLevel.Track6);
				Board2.TryAppendCar(trackLevel.Track7, true, false);
				Map.LinkTracks(trackLevel.Track8, trackLevel.Track7);
				Board2.TryAppendCar(trackLevel.Track8, true, false);
				Map.LinkTracks(trackLevel.Track9, trackLevel.Track8);
				Board2.TryAppendCar(trackLevel.Track9, true, false);
				Map.LinkTracks(trackLevel.Track10, trackLevel.Track9);
				Board2.TryAppendCar(trackLevel.Track10, true, false);
				Map.LinkTracks(trackLevel.Track11, trackLevel.Track10);
				Board2.TryAppendCar(trackLevel.Track11, true, false);
				// Stops at Count - 1, so the last start piece is not made a car. That piece is the
				// cursor (column 7, row 3).
				for (int i = 0; i < startTracks.Count - 1; i++)
				{
					Board2.TryAppendCar(startTracks[i], true, false);
				}
				Board2.ScheduleRefresh(0.5f);
				SetIsActive(false);
				Board2.ReleaseBrakes();
				// In the start chunk the character sits at column 7, row 4, one row past the
				// cursor at row 3, hence Y + 1.
				GridPoint2 tile = TrackMap.ToTile(GetCursor().WorldPosition);
				Character character = Map.GetNodeAtCell(tile.X, tile.Y + 1) as Character;
				evaluator.Place(character, tile);
				chargeTimer.Reset(true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The station grid is pushed right so it starts no earlier than the start chunk's right
		/// edge. If the chunk reports width 11 at X 0, the grid's X becomes at least 11, and the
		/// split layer size is the grid width plus that X.
		/// </summary>
		private void QueueStartLayer()
		{
			startChunk = BuildStartChunk();
			ControlBase grid = evaluator.BuildGrid(Board2, Biome);
			grid.Overlay.X = Scalar.Max(grid.Overlay.X, (Scalar)startChunk.Width() + startChunk.Overlay.X);
			int size = grid.Width() + (int)grid.Overlay.X;
			QueueAction(new SplitLayerGenerator(size, startChunk, grid));
		}

		/// <summary>
		/// On the first call, when startChunk is null, it only builds the chunk and queues nothing.
		/// Otherwise it reskins the opening tiles, their children, the track pieces and the start
		/// pieces to Biome, marks the first map part for rebuild, and queues a looping builder of
		/// start chunk, segments and end chunk.
		/// </summary>
		private void QueueBiomeMap()
		{
			if (startChunk == null)
			{
				startChunk = BuildStartChunk();
				return;
			}
			foreach (WorldObject tile in startChunk.GetTiles())
			{
				tile.SetKind(Biome);
			}
			foreach (WorldObject tile in trackLevel.GetTiles())
			{
				// Tiles from the track level may be null.
				if (tile != null)
				{
					tile.SetKind(Biome);
					SceneObject[] children = tile.GetChildren<SceneObject>().ToArray();
					foreach (SceneObject child in children)
					{
						child.SetLayer(Biome);
					}
				}
			}
			Map.GetMapParts()[0].MarkRebuild();
			foreach (SceneObject content in trackLevel.GetContents().Where((SceneObject item) => item is TrackPiece))
			{
				content.SetLayer(Biome);
			}
			startTracks.ForEach(ApplyBiome);
			ParallelMapBuilder builder = new ParallelMapBuilder();
			builder.Kind = Biome;
			builder.Size = TotalCapacity;
			// BuildEndChunks also pushes the end chunk's cursor candidate onto pendingTracks.
			builder.SetChunks(new ControlBase[] { startChunk }.Concat(EndlessRougeScene.BuildSegments(Biome, GetModeSetting().ForObject(this, 0), GetModeSetting().GetVariant())).Concat(BuildEndChunks())
				.ToArray());
			builder.Rng = GameMode.CreateSink();
			// ModeStore is notified after the mode's sink is taken.
			ModeStore.Remove(this);
			builder.SetVerbose(true);
			builder.SetSymmetric(true);
			builder.SetLooping(true);
			QueueAction(builder);
		}

		/// <summary>
		/// Builds the 11x5 opening. Row 4 shows two tiles holding a PitWallWrapper and a Character
		/// at columns 6 and 7. Row 3 holds eight start pieces at columns 0..7 with a TrackEnd at
		/// column 8. Tiles (2,2) and (3,2) each get six dark blocks, wood on one and stone on the
		/// other.
		/// </summary>
		private ControlBase BuildStartChunk()
		{
			ControlBase chunk = new ControlBase(11, 5, true, Kind.Option0);
			chunk.Overlay.X = (Scalar)0;
			chunk.Overlay.Y = (Scalar)8;
			chunk.IsDirty(true);
			chunk.ScrollX(3);
			int row = 4;
			int column = 6;
			chunk.TileAt(column, row).Hidden = false;
			chunk.TileAt(column + 1, row).Hidden = false;
			Character character = new Character(Biome);
			PitWallWrapper wrapper = new PitWallWrapper(character);
			chunk.PlaceContentAt(column, row, wrapper);
			chunk.PlaceContentAt(column + 1, row, character);
			TrackEnd bumper = new TrackEnd();
			chunk.PlaceContentAt(8, row - 1, bumper);
			for (int i = 0; i <= 7; i++)
			{
				startTracks.Add(new TrackPiece());
				chunk.PlaceContentAt(i, row - 1, startTracks.Last());
			}
			WorldObject woodTile = chunk.TileAt(2, row - 2);
			WorldObject stoneTile = chunk.TileAt(3, row - 2);
			for (int j = 0; j < 6; j++)
			{
				new MaterialBlock(MaterialBlock.MaterialKind.Wood, MaterialBlock.WoodType.Dark).Parent = woodTile;
				new MaterialBlock(MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark).Parent = stoneTile;
			}
			// Column 7, row 3 holds the last start piece added above.
			SetCursor(chunk.ContentAt(7, 3) as TrackPiece);
			foreach (WorldObject tile in chunk.GetTiles())
			{
				tile.Highlight();
			}
			return chunk;
		}

		/// <summary>
		/// Does nothing until the cursor is linked to rail and lies at X 15 or more. It then clears
		/// and hides the cell to its right, joins a new piece there, and calls CanPlaceOnPart three
		/// times with new pieces at a free tile found within 6 of the cell below the cursor.
		/// </summary>
		private void ExtendCursorTrack()
		{
			if (cursor.ConnectedRail == null || cursor.WorldPosition.X < 15f)
			{
				return;
			}
			Vector3 position = cursor.WorldPosition;
			GridPoint2 tile = TrackMap.ToTile(position);
			Map.GetNodeAtCell(tile.X + 1, tile.Y)?.Destroy(true);
			Map.GetTileAtCell(tile.X + 1, tile.Y).Hidden = true;
			TrackPiece track = new TrackPiece(true, false);
			Map.TryConnectTrack(track, position + new Vector3(1f, 0f, 0f), null, track, false);
			if (Map.TryFindFreeTile(position + new Vector3(0f, -1f, 0f), Trap, out var freeTile, 6, null))
			{
				Vector3 center = Map.GetTileCenter(freeTile);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
				Map.CanPlaceOnPart(new TrackPiece(), center, false, false, null);
			}
		}

		/// <summary>
		/// Makes the newest pending piece the cursor and points the train's next cell at its
		/// truncated position. It locks three cells two rows above, along with the cell at (+1,
		/// +1), which it also hides, then recomputes paths and reskins the node one row down.
		/// </summary>
		private void AdvanceCursor()
		{
			SetCursor(pendingTracks.Pop());
			Vector3 position = GetCursor().WorldPosition;
			Board2.SetNextCell(new GridPoint2((int)position.X, (int)position.Y));
			Map.GetTileAtCell(Board2.GetNextCell().X + 1, Board2.GetNextCell().Y - 2).Locked = true;
			Map.GetTileAtCell(Board2.GetNextCell().X, Board2.GetNextCell().Y - 2).Locked = true;
			Map.GetTileAtCell(Board2.GetNextCell().X - 1, Board2.GetNextCell().Y - 2).Locked = true;
			Map.GetTileAtCell(Board2.GetNextCell().X + 1, Board2.GetNextCell().Y + 1).Locked = true;
			Map.GetTileAtCell(Board2.GetNextCell().X + 1, Board2.GetNextCell().Y + 1).Hidden = true;
			Map.RecomputeOptimalPaths();
			// In the end chunk the character sits at (1,3), one row past the piece at (1,2).
			SceneObject node = Map.GetNodeAtCell(Board2.GetNextCell().X, Board2.GetNextCell().Y + 1);
			if (node != null)
			{
				node.SetLayer(skin);
			}
		}

		/// <summary>
		/// Builds a 3x4 closing chunk: a track piece, Hub and TrackEnd along row 2, and a wrapper
		/// and a skin-coloured character on row 3. The chunk is set flush with TotalCapacity. Each
		/// call pushes one more entry onto pendingTracks.
		/// </summary>
		private ControlBase[] BuildEndChunks()
		{
			ControlBase chunk = new ControlBase(3, 4, true, Kind.Option0);
			chunk.ScrollY(2);
			chunk.PlaceContentAt(0, 2, new TrackPiece(true, false));
			chunk.PlaceContentAt(1, 2, new Hub(null));
			chunk.PlaceContentAt(2, 2, new TrackEnd());
			Character character = new Character(skin);
			PitWallWrapper wrapper = new PitWallWrapper(character);
			chunk.PlaceContentAt(0, 3, wrapper);
			chunk.PlaceContentAt(1, 3, character);
			chunk.TileAt(0, 3).Hidden = false;
			chunk.TileAt(1, 3).Hidden = false;
			chunk.TileAt(2, 3).Hidden = false;
			chunk.IsDirty(true);
			chunk.Overlay.X = (Scalar)(TotalCapacity - chunk.Width());
			pendingTracks.Push(chunk.ContentAt(1, 2) as TrackPiece);
			return new ControlBase[1] { chunk };
		}

		/// <summary>
		/// Walks the train's optimal path from the last piece of its chain and lays a new piece on
		/// each path tile that has none. Once one connection fails, later tries pass true as the
		/// last argument. A tile that fails is cleared according to its kind.
		/// </summary>
		public override void ShowHelp()
		{
			bool connected = true;
			Map.RecomputeOptimalPaths();
			TrackPiece previous = Map.GetTrackChain(Board2, null).Last();
			foreach (GridPoint2 tile in Map.OptimalPaths[Board2])
			{
				TrackPiece track = Map.GetTrackAt(tile);
				if (track == null)
				{
					track = new TrackPiece();
					if (!Map.TryConnectTrackToPath(track, Map.GetTileCenter(tile), Board2, previous, !connected))
					{
						connected = false;
						WorldObject worldObject = Map.GetTileAt(tile);
						if (ObjectLookup.TryCast<CraterTile, WorldObject>(worldObject, out var crater))
						{
							if (crater.FindChild<BridgeSupport>() == null)
							{
								worldObject.Children.ForEach(delegate(IMovable child)
								{
									(child as Context)?.Destroy(false);
								});
								// A crater with no BridgeSupport gets a wood block if its kind is
								// walkable, and a stone block otherwise.
								Map.CanPlaceOnPart(new MaterialBlock(BiomeExtensions.IsWalkable(crater.GetKind()) ? MaterialBlock.MaterialKind.Wood : MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), crater.WorldPosition, false, false, null);
							}
							else
							{
								worldObject.Children.ForEach(delegate(IMovable child)
								{
									(child as Context)?.Destroy(false);
								});
							}
						}
						else if (ObjectLookup.TryCast<Game.Terrain.Rock, WorldObject>(worldObject, out var rock))
						{
							rock.FindChild<ObjectProperty>()?.ApplyState(true);
							rock.FindChild<ObjectProperty>()?.FindChild<MaterialBlock>()?.Destroy(true);
							rock.FindChild<MaterialBlock>()?.Destroy(true);
						}
						else if (ObjectLookup.TryCast<Plant, WorldObject>(worldObject, out var plant))
						{
							plant.FindChild<PropertyState>()?.FellTree();
							plant.FindChild<MaterialBlock>()?.Destroy(true);
							worldObject.Children.ForEach(delegate(IMovable child)
							{
								(child as Context)?.Destroy(false);
							});
						}
						else
						{
							worldObject.Children.ForEach(delegate(IMovable child)
							{
								(child as Context)?.Destroy(false);
							});
						}
					}
				}
				// previous advances even when the connection failed, so the next tile links to the
				// piece just made.
				previous = track;
			}
		}

		/// <summary>
		/// The Train is given the track count before the add, which is the index it then takes in
		/// Map.Tracks.
		/// </summary>
		protected virtual Train CreateBoard()
		{
			Board2 = new Train(Map.Tracks.Count);
			BoardNotifier.Remove(this);
			Map.Tracks.Add(Board2);
			AddChild(Board2);
			Board2.RestoreWagons();
			ConfigureBoard();
			navigator.SetTarget(Board2);
			return Board2;
		}

		private void ConfigureBoard()
		{
			// The remote setter may deliver null.
			if (Board2 != null)
			{
				Board2.predictsAhead = true;
				Board2.boostEnabled = true;
				Board2.brakeAccumulates = false;
			}
		}

		/// <summary>
		/// Returns the head's X, never below 15. When zoom is above zero it is snapped to the
		/// nearest 0.5. The two blend terms are the same value, so the weight doesn't change the
		/// result. For example, a head at 17.3 gives 34.6, which rounds to 35, then 17.5.
		/// </summary>
		protected override float GetBaseValue()
		{
			int minimum = 15;
			if (Board2 == null)
			{
				return minimum;
			}
			Board2.EnsureStarted();
			float value = Math.Max(Board2.GetHeadPosition().X, minimum);
			float focus = GameContext.GetCurrent().GetViewManager().ZoomLevel;
			if (focus > 0f)
			{
				float weight = focus / 45f;
				float rounded = (float)Math.Round((double)(value * 2f)) / 2f;
				value = weight * rounded + (1f - weight) * rounded;
			}
			return value;
		}

		/// <summary>
		/// Places a worker below the first start piece, offset by column. For example, with the
		/// piece at (3.0, 11.0) and column 2, the tile is (5, 10).
		/// </summary>
		public override Worker SpawnUnit(int column, int row, Controller controller)
		{
			Worker worker = new Worker(column, row, controller, -1);
			Vector3 start = startTracks[0].WorldPosition;
			GridPoint2 tile = new GridPoint2((int)start.X + column, (int)start.Y - 1);
			PlaceUnit(worker, tile.X, tile.Y);
			return worker;
		}

		public override Train CreateEntity(Vector3 position, SceneObject source)
		{
			return Board2;
		}

		/// <summary>
		/// Finished once the base flag is set or all wagons report ready. Before a train exists it
		/// is never finished.
		/// </summary>
		public override bool HasFinished()
		{
			if (GetIsFinished())
			{
				return true;
			}
			if (Board2 == null)
			{
				return false;
			}
			if (Board2.AllWagonsReady())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Picks the level type that the current phase's job produces. In Preparing the answer
		/// depends on whether any map parts exist yet, and Pursuing expects none.
		/// </summary>
		public override Type GetUnitType()
		{
			switch (GetPhase())
			{
			case PhaseKind.Preparing:
				if (Map.GetMapParts().GetCount() != 0)
				{
					return typeof(SparseFillGenerator.FilledMap);
				}
				return typeof(UniformGenerator.UniformMap);
			case PhaseKind.Built:
				return typeof(WeightedGrid);
			case PhaseKind.Completing:
				return typeof(SparseFillGenerator.FilledMap);
			case PhaseKind.Building:
				return typeof(WeightedGrid);
			case PhaseKind.Idle:
				return typeof(VoronoiGenerator.VoronoiMap);
			case PhaseKind.Pursuing:
				return null;
			default:
				return null;
			}
		}

		/// <summary>
		/// A linked cursor counts as near when the head is within 1 unit of it. A removed cursor
		/// counts as near once the head's tile has X of 3 or less.
		/// </summary>
		public bool IsCursorNearby()
		{
			Vector3 head = Board2.GetHeadPosition();
			if (GetCursor().ConnectedRail != null)
			{
				return Vector3.Distance(GetCursor().WorldPosition, head) < 1f;
			}
			if (GetCursor().Removed)
			{
				return Map.GetTileAt(TrackMap.ToTile(Board2.GetHeadPosition())).Position3.X <= 3;
			}
			return false;
		}

		private void FixBoardTracks()
		{
			foreach (TrackPiece track in Map.GetTrackChain(Board2, null))
			{
				track.IsFixed = true;
			}
		}

		/// <summary>
		/// A worker standing on a ScrewPart turns it into an ItemSlot child of this screen, the
		/// part is destroyed, and the worker is nudged.
		/// </summary>
		private void CollectScrews()
		{
			foreach (Worker worker in Map.GetUnits())
			{
				ScrewPart screw = Map.GetNodeOnTile(TrackMap.ToTile(worker.WorldPosition)) as ScrewPart;
				if (screw != null)
				{
					AddChild(new ItemSlot(screw));
					screw.Destroy(false);
					worker.MoveTowardTarget(0.5f, 0.1f);
				}
			}
		}

		/// <summary>
		/// Called every Idle frame. If the cursor isn't linked and the cell right of the train's
		/// last chain piece is empty, it tears down the start area as a side effect and returns
		/// true.
		/// </summary>
		public bool CanSpawnAt(TrackMap map)
		{
			if (GetCursor().ConnectedRail != null)
			{
				return true;
			}
			TrackPiece last = map.GetTrackChain(Board2, null).LastOrDefault();
			if (map.GetTileAtCell((int)last.WorldPosition.X + 1, (int)last.WorldPosition.Y) is EmptyTile)
			{
				DestroyStart();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts from the character one row past the cursor. In start-chunk terms, with the
		/// character at (7,4), it destroys the bumper at (8,3), the start piece at (6,3), the
		/// wrapper at (6,4) and the cursor, then hides and locks row 4 from column 6 to 8.
		/// </summary>
		private void DestroyStart()
		{
			GridPoint2 tile = TrackMap.ToTile(GetCursor().WorldPosition);
			tile = (GridPoint2)PairFactory.Create(tile.X, tile.Y + 1);
			Character character = Map.GetNodeOnTile(tile) as Character;
			AddChild(new ModelExplosion(character.RenderState.GetMesh(), character.WorldPosition, character.Velocity(), character.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
			character.Destroy(false);
			Map.GetNodeAtCell(tile.X + 1, tile.Y - 1).Destroy(false);
			Map.GetNodeAtCell(tile.X - 1, tile.Y - 1)?.Destroy(false);
			Map.GetNodeAtCell(tile.X - 1, tile.Y)?.Destroy(false);
			GetCursor().Destroy(false);
			Map.GetTileAtCell(tile.X + 1, tile.Y).Hidden = true;
			Map.GetTileAtCell(tile.X - 1, tile.Y).Hidden = true;
			Map.GetTileAtCell(tile.X, tile.Y).Hidden = true;
			Map.GetTileAtCell(tile.X + 1, tile.Y).Locked = true;
			Map.GetTileAtCell(tile.X - 1, tile.Y).Locked = true;
			Map.GetTileAtCell(tile.X, tile.Y).Locked = true;
		}

		/// <summary>
		/// None queues a Voronoi map straight onto ActionQueue and keeps its sink. Rebuild builds
		/// end chunks and a flag-layer generator that reuses that sink. Spawn queues a sparse fill
		/// of 40 over the station grid.
		/// </summary>
		private void RunAction(ActionKind action)
		{
			if (action == ActionKind.None)
			{
				VoronoiGenerator generator = new VoronoiGenerator(TotalCapacity, false, false);
				generator.Rng = GetModeSetting().CreateSink();
				ModeStore.Remove(this);
				seedSink = generator.Rng;
				ToolNotifier.Remove(this);
				ActionQueue.Enqueue(generator);
			}
			else if (action == ActionKind.Rebuild)
			{
				ControlBase[] endChunks = BuildEndChunks();
				FlagLayerGenerator generator = new FlagLayerGenerator();
				generator.Size = TotalCapacity;
				generator.ExtraLayers = EndlessRougeScene.BuildSegments(Biome, GameMode.ForObject(this, ActionIndex), GetModeSetting().GetVariant()).Concat(endChunks).ToArray();
				generator.Rng = seedSink;
				QueueAction(generator);
			}
			else if (action == ActionKind.Spawn)
			{
				QueueAction(new SparseFillGenerator(40, evaluator.BuildGrid(Board2, Biome)));
			}
		}

		/// <summary>
		/// Workers are marked zoomed in (their name tags leave out the ping readout) while the
		/// camera focus is nonzero.
		/// </summary>
		protected override void OnFrame(UpdateContext context)
		{
			// Runs before the speed and zoom changes below.
			base.OnFrame(context);
			UpdateCamera(context);
			Board2.SetCurrentSpeed(0f);
			if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f)
			{
				for (int i = 0; i < context.Input.GetUnits().Count; i++)
				{
					context.Input.GetUnits()[i].IsZoomedIn = true;
				}
			}
			// A screenshot is taken on every frame the train is reversed.
			if (Board2.IsReversed())
			{
				CaptureScreenshot(true);
			}
		}

		/// <summary>
		/// In Preparing and Completing, focus rises with the charge timer's elapsed fraction. In
		/// Building and Built, it falls with the remaining fraction. Remote copies also call this
		/// from Prepare.
		/// </summary>
		private void UpdateCamera(UpdateContext context)
		{
			switch (GetPhase())
			{
			// Leaves zoom alone while the train is reversed.
			case PhaseKind.Idle:
				if (!Board2.IsReversed())
				{
					SetFocus(0f);
				}
				Board2.crashWarningMuted = false;
				break;
			case PhaseKind.Preparing:
			case PhaseKind.Completing:
			{
				Board2.crashWarningMuted = true;
				if (chargeTimer.IsRunning && !chargeTimer.IsExpired)
				{
					float fraction = chargeTimer.GetElapsedFraction();
					SetFocus(fraction);
				}
				else
				{
					SetFocus(1f);
				}
				// The hint's alpha follows the cooldown's elapsed fraction, and it stays at 0
				// until the cooldown runs.
				bool insideLobby = evaluator.GetLobbyHint().ContainsAll(Map.GetUnits());
				if (!cooldownTimer.IsRunning)
				{
					evaluator.SetHintAlpha(0f, insideLobby);
					break;
				}
				float cooldown = cooldownTimer.GetElapsedFraction();
				evaluator.SetHintAlpha(cooldown, insideLobby);
				break;
			}
			case PhaseKind.Pursuing:
				// Crash warnings stay muted only while the cursor is linked. Nothing here unmutes
				// them.
				if (cursor.ConnectedRail != null)
				{
					Board2.crashWarningMuted = true;
				}
				break;
			case PhaseKind.Building:
			case PhaseKind.Built:
				if (chargeTimer.IsRunning && !chargeTimer.IsExpired)
				{
					float remaining = chargeTimer.GetRemainingFraction();
					SetFocus(remaining);
				}
				else
				{
					SetFocus(0f);
				}
				break;
			default:
				SetFocus(0f);
				break;
			}
		}

		/// <summary>
		/// One frame of the phase machine. The train's power class and speed limit are set from the
		/// unit count at the end of every frame, except when returning to the lobby.
		/// </summary>
		protected override void UpdateFrame(UpdateContext context)
		{
			base.UpdateFrame(context);
			SetActionCounter(base.GetScore(0));
			// Advancing a map part clears the active flag.
			bool advanced = TryAdvanceMapPart();
			SetIsActive(GetIsActive() && !advanced);
			switch (GetPhase())
			{
			case PhaseKind.Idle:
				Board2.autoReverse = false;
				themeChanged = false;
				CollectScrews();
				if (GetIsActive())
				{
					WaitForMapParts();
					SetIsActive(false);
				}
				// Jumps into the Pursuing code for this frame while the phase stays Idle.
				if (IsCursorNearby())
				{
					FixBoardTracks();
					CursorNotifier.Remove(this);
					goto case PhaseKind.Pursuing;
				}
				if (CanSpawnAt(context.Input))
				{
					SetPhase(PhaseKind.Pursuing);
					CursorNotifier.Remove(this);
					FixBoardTracks();
				}
				break;
			case PhaseKind.Pursuing:
			{
				// Reset each Pursuing frame, so the next Building/Built can place objects again.
				objectsPlaced = false;
				Board2.autoReverse = true;
				bool closeToCursor = Vector3.Distance(GetCursor().WorldPosition, Board2.GetHeadPosition()) < 4f;
				if (!approachTimer.IsRunning && GetCursor().Removed)
				{
					approachTimer.Start();
					approachTimer.Reset(true);
				}
				else if (!approachTimer.IsRunning && closeToCursor)
				{
					GridPoint2 tile = TrackMap.ToTile(GetCursor().WorldPosition);
					Map.GetNodeAtCell(tile.X, tile.Y + 1);
					approachTimer.Start();
				}
				// Within 4 units, the target speed drops by 0.5 per second but never below 0.4,
				// and a lower value is raised to 0.4. Farther out it rises by 0.9 per second up to
				// 3. For example, 1.0 at a 0.016 s step near the cursor becomes 0.992.
				if (closeToCursor)
				{
					if (Board2.GetTargetSpeed() >= 0.4f)
					{
						Train board = Board2;
						board.SetTargetSpeed(board.GetTargetSpeed() - 0.5f * (float)context.Time.ElapsedGameTime.TotalSeconds);
					}
					else
					{
						Board2.SetTargetSpeed(0.4f);
					}
				}
				else
				{
					Train board = Board2;
					board.SetTargetSpeed(board.GetTargetSpeed() + 0.9f * (float)context.Time.ElapsedGameTime.TotalSeconds);
					if (Board2.GetTargetSpeed() >= 3f)
					{
						Board2.SetTargetSpeed(3f);
					}
				}
				approachTimer.ApplyState(context);
				// The train is held while near. Once the approach timer expires, a linked cursor
				// leads to Completing, with a fill map queued and all trains released. Otherwise
				// the phase moves to Building.
				if (IsCursorNearby())
				{
					Board2.SetTargetSpeed(0f);
					Board2.ReleaseBrakes();
					if (approachTimer.IsExpired)
					{
						approachTimer.Stop();
						if (GetCursor().ConnectedRail != null)
						{
							SetPhase(PhaseKind.Completing);
							RunAction(ActionKind.Spawn);
							chargeTimer.Start();
							foreach (Train train in Map.Tracks)
							{
								train.ReleaseBrakes();
							}
							Board2.RecordHeadSpeed();
							StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.JeepCrushed, StatisticsCategory.Add, 1f, null, null);
						}
						else
						{
							SetPhase(PhaseKind.Building);
							Board2.RecordHeadSpeed();
							StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.JeepExtractedAlive, StatisticsCategory.Add, 1f, null, null);
						}
						SetIsActive(true);
					}
				}
				break;
			}
			// Until the first biome map is queued, Preparing runs the Completing logic.
			case PhaseKind.Preparing:
				if (!firstBuildPending)
				{
					goto case PhaseKind.Completing;
				}
				if (firstBuildPending && !GetIsActive() && GetPhase() == PhaseKind.Preparing)
				{
					SetPhase(PhaseKind.Built);
					firstBuildPending = false;
				}
				break;
			case PhaseKind.Completing:
			{
				// AllAtLobby is read before the condition below so that its value is reused there.
				bool allAtLobby = AllAtLobby();
				DayTimer.Stop();
				needsCleanup = true;
				if (GetIsActive())
				{
					SetIsActive(false);
					WaitForMapParts();
					advanced = true;
				}
				else if (AllAtContinue() | allAtLobby && chargeTimer.IsExpired)
				{
					if (!cooldownTimer.IsRunning)
					{
						cooldownTimer.Start();
					}
					else if (!cooldownTimer.IsExpired)
					{
						cooldownTimer.Update(context.Time);
					}
					else
					{
						// return skips the train updates at the end of the frame.
						if (allAtLobby)
						{
							GameContext.GetCurrent().GetRenderer().ClearScreens();
							GameContext.GetCurrent().GetRenderer().AddScreen(new GameplayScreen(new LobbyScreen(), false));
							return;
						}
						evaluator.ResetStation();
						SetIsActive(true);
						chargeTimer.Start();
						// Biome and skin follow the train class, and a changed theme forces a full
						// rebuild outside Preparing.
						themeChanged = Board2.GetTrainClass() != Biome;
						if (themeChanged)
						{
							Biome = Board2.GetTrainClass();
							skin = Board2.GetTrainClass();
						}
						FlagNotifier.Remove(this);
						bool showLoading = false;
						if (GetPhase() == PhaseKind.Preparing)
						{
							QueueBiomeMap();
							SetPhase(PhaseKind.Built);
							firstBuildPending = true;
							showLoading = true;
						}
						else
						{
							SetPhase(PhaseKind.Building);
							if (themeChanged)
							{
								ClearJobs();
								RunAction(ActionKind.Rebuild);
								showLoading = true;
							}
						}
						if (showLoading)
						{
							loadingPanel = new OptInPanel(MenuFactory2.CreateStaticLabel(Strings.GetText(Strings.Instance.Loading), Strings.GetText(Strings.Instance.GeneratingMap), false));
							loadingPanel.AutoClose = false;
							loadingPanel.IsPopup = true;
							((IScreen)loadingPanel).Update(context.Time);
							GameContext.GetCurrent().GetRenderer().AddScreen(loadingPanel);
						}
					}
				}
				else
				{
					// Leaving the zones stops the cooldown, so it starts over on the next try.
					cooldownTimer.Stop();
					chargeTimer.ApplyState(context);
					evaluator.SetHintAlpha(0f, false);
					if (GetPhase() == PhaseKind.Preparing)
					{
						GridPoint2 tile = TrackMap.ToTile(GetCursor().WorldPosition);
						Character character = Map.GetNodeAtCell(tile.X, tile.Y + 1) as Character;
						// While Preparing, the start character's layer is kept on the train class.
						if (character.GetLayer() != Board2.GetTrainClass())
						{
							character.SetLayer(Board2.GetTrainClass());
						}
					}
				}
				// True when a map part advanced this frame, or when the active flag was cleared
				// above. The station is then placed again at the cursor's character.
				if (advanced)
				{
					GridPoint2 tile = TrackMap.ToTile(GetCursor().WorldPosition);
					Character character = Map.GetNodeAtCell(tile.X, tile.Y + 1) as Character;
					evaluator.Place(character, tile);
				}
				break;
			}
			case PhaseKind.Building:
			case PhaseKind.Built:
				// Waits for the new map parts once. Built additionally suppresses the newest part.
				Board2.autoReverse = false;
				if (GetIsActive())
				{
					WaitForMapParts();
					SetIsActive(false);
					if (GetPhase() == PhaseKind.Built)
					{
						Map.GetMapParts().Last().Suppressed = true;
					}
				}
				loadingPanel?.ExitScreen();
				loadingPanel = null;
				if (chargeTimer.IsRunning && !chargeTimer.IsExpired)
				{
					chargeTimer.ApplyState(context);
				}
				else
				{
					// Runs only after the charge timer stops or expires. The cursor moves to the
					// next pending piece before objects are placed.
					ExtendCursorTrack();
					AdvanceCursor();
					SetPhase(PhaseKind.Resetting);
					if (needsCleanup)
					{
						ResetObjects(context);
					}
					else
					{
						PlaceObjects(context);
					}
				}
				break;
			// None must run before Rebuild, because Rebuild reads the seedSink that None stores.
			case PhaseKind.Resetting:
				DayTimer.Start();
				RunAction(ActionKind.None);
				SetPhase(PhaseKind.Idle);
				RunAction(ActionKind.Rebuild);
				break;
			}
			Board2.SetPowerClass(context.Input.GetUnits().Count);
			Board2.SetSpeedLimit(EndlessRougeScene.GetDelayFor(context.Input.GetUnits().Count, Board2.GetTrainClass()));
		}

		/// <summary>
		/// True only when no dead worker is in either zone, every worker is in the continue zone,
		/// and the train has a complete set.
		/// </summary>
		private bool AllAtContinue()
		{
			if (evaluator != null)
			{
				bool anyDead = evaluator.GetContinueHint().FindInside(Map.GetUnits(), (Worker worker) => worker.IsDead()) != null || evaluator.GetLobbyHint().FindInside(Map.GetUnits(), (Worker worker) => worker.IsDead()) != null;
				bool allInside = evaluator.GetContinueHint().ContainsAll(Map.GetUnits());
				evaluator.GetLobbyHint().ContainsAll(Map.GetUnits());
				if (allInside)
				{
					allInside = Board2.HasCompleteSet();
				}
				return !anyDead && allInside;
			}
			return false;
		}

		/// <summary>
		/// Like AllAtContinue, but requires every worker in the lobby zone and has no train check.
		/// </summary>
		private bool AllAtLobby()
		{
			if (evaluator != null)
			{
				bool anyDead = evaluator.GetContinueHint().FindInside(Map.GetUnits(), (Worker worker) => worker.IsDead()) != null || evaluator.GetLobbyHint().FindInside(Map.GetUnits(), (Worker worker) => worker.IsDead()) != null;
				bool allInside = evaluator.GetLobbyHint().ContainsAll(Map.GetUnits());
				return !anyDead && allInside;
			}
			return false;
		}

		/// <summary>
		/// Runs only if this cycle hasn't placed objects yet. It destroys every Barrel and
		/// Gameplay.Rock and each Breakable not held by a live BuffWagon, then places fresh ones.
		/// Each filter is disposed after its pass.
		/// </summary>
		private void ResetObjects(UpdateContext context)
		{
			if (!objectsPlaced && Board2 != null)
			{
				EntityFilter<Barrel> barrels = CreateFilter<Barrel>(false);
				barrels.Refresh();
				foreach (Barrel barrel in barrels.Items)
				{
					barrel.Destroy(true);
				}
				barrels.Dispose();
				EntityFilter<Breakable> breakables = CreateFilter<Breakable>(false);
				breakables.Refresh();
				foreach (Breakable breakable in breakables.Items)
				{
					BuffWagon wagon = breakable.Parent as BuffWagon;
					if (wagon == null || wagon.Removed)
					{
						breakable.Destroy(true);
					}
				}
				breakables.Dispose();
				EntityFilter<Gameplay.Rock> rocks = CreateFilter<Gameplay.Rock>(false);
				rocks.Refresh();
				foreach (Gameplay.Rock rock in rocks.Items)
				{
					rock.Destroy(true);
				}
				rocks.Dispose();
				PlaceObjects(context);
				needsCleanup = false;
			}
		}

		/// <summary>
		/// Missing or removed pieces are recreated first. The Door is left where it is while a
		/// BuffWagon holds it.
		/// </summary>
		private void PlaceObjects(UpdateContext context)
		{
			if (objectsPlaced)
			{
				return;
			}
			if (Door == null || Door.Removed)
			{
				Door = new Breakable();
				Door.SetLayer(Board2.GetTrainClass());
				AddChild(Door);
				DoorNotifier.Remove(this);
			}
			if (Gate == null || Gate.Removed)
			{
				Gate = new Barrel();
				AddChild(Gate);
				GateNotifier.Remove(this);
			}
			if (Trap == null || Trap.Removed)
			{
				Trap = new Gameplay.Rock();
				AddChild(Trap);
				TrapNotifier.Remove(this);
			}
			if (!(Door.Parent is BuffWagon))
			{
				PlaceNearHead(context, Door);
			}
			PlaceNearHead(context, Trap);
			PlaceNearHead(context, Gate);
			objectsPlaced = true;
		}

		/// <summary>
		/// Leaves the resource alone when a live parent that isn't a WorldObject holds it. It tries
		/// a route from the cell below the head car when that cell is terrain, then from the head
		/// itself, each within 15. When both succeed, the head placement runs last.
		/// </summary>
		private void PlaceNearHead(UpdateContext context, Tool resource)
		{
			Vector3 head = Board2.GetHeadCar().WorldPosition;
			Vector3 below = Board2.GetHeadCar().WorldPosition + new Vector3(0f, -1f, 0f);
			if (resource.Parent != null && !(resource.Parent is WorldObject) && !(resource.Parent as Context).Removed)
			{
				return;
			}
			if (Map.GetTileAt(TrackMap.ToTile(below)) is TerrainTile && context.Input.TryFindRoute(below, resource, out var belowTile, 15))
			{
				context.Input.CanPlaceOnPart(resource, context.Input.GetTileCenter(belowTile), false, false, null);
			}
			if (context.Input.TryFindRoute(head, resource, out var headTile, 15))
			{
				context.Input.CanPlaceOnPart(resource, context.Input.GetTileCenter(headTile), false, false, null);
			}
		}

		private void PlaceAtHead(UpdateContext context, Tool resource)
		{
			Vector3 head = Board2.GetHeadCar().WorldPosition;
			if (context.Input.TryFindRoute(head, resource, out var headTile, 15))
			{
				context.Input.CanPlaceOnPart(resource, context.Input.GetTileCenter(headTile), false, false, null);
			}
		}

		/// <summary>
		/// Remote copies update the camera here. Once more than one map part exists, outside
		/// Preparing and while not active, the first two parts are rebuilt a single time.
		/// </summary>
		public override void Prepare(UpdateContext context)
		{
			base.Prepare(context);
			if (IsRemote())
			{
				UpdateCamera(context);
			}
			if (!mapPartsRefreshed && context.Input.GetMapParts().GetCount() > 1 && phase != PhaseKind.Preparing && !GetIsActive())
			{
				mapPartsRefreshed = true;
				Map.GetMapParts()[0].MarkRebuild();
				Map.GetMapParts()[1].MarkRebuild();
			}
		}

		/// <summary>
		/// Zoom is the fourth power of strength times 60. For example, 0.5 gives 0.0625 * 60 =
		/// 3.75, and 1 gives 60.
		/// </summary>
		private void SetFocus(float strength)
		{
			GameContext.GetCurrent().GetViewManager().ZoomLevel = strength * strength * strength * strength * 60f;
			if (cursor != null)
			{
				GameContext.GetCurrent().GetViewManager().ZoomCenter = cursor.WorldPosition;
			}
		}

		/// <summary>
		/// Music is held back while the approach timer runs and during Built and Building.
		/// </summary>
		protected override bool IsMusicAllowed(MusicTheme theme)
		{
			if (base.IsMusicAllowed(theme) && !approachTimer.IsRunning && GetPhase() != PhaseKind.Built)
			{
				return GetPhase() != PhaseKind.Building;
			}
			return false;
		}

		private void ApplyBiome(TrackPiece track)
		{
			track.SetLayer(Biome);
		}

		private enum ActionKind
		{
			None,
			Rebuild,
			Spawn
		}

		/// <summary>
		/// Synced as byte casts of these values, so reordering the members changes what is sent.
		/// </summary>
		private enum PhaseKind
		{
			Preparing,
			Idle,
			Pursuing,
			Completing,
			Building,
			Resetting,
			Built
		}
	}
}
