/*
 * Runs one endless-run scene that alternates between themed stages and Option6 stages, switching
 * at a water track linked to a tracked unit. UpdateFrame drives the switch as a state machine:
 * Placing, Approaching, Recovering, Ending, Cancelled and then Waiting. A TurnPlanner starts
 * building the next stage's boards and map on a background thread as soon as it is created. The
 * scene joins that thread in Approaching before it appends the planned map parts, first the layout
 * and later the result. UnitSlot is a networked child that holds the current unit and the stored
 * kind, so both are kept across syncs; the scene's slotSender maps it back into the unitSlot
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Gameplay;
using Layout;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Screens;
using Scripting;
using Statistics;
using Support;
using Wagons;
namespace Game.Terrain
{
	public class PlayScene : EndlessRougeScene
	{
		private TrackPiece waterChainEnd;
		private UnitSlot unitSlot = null;
		private Sender slotSender;
		private bool conveyorAdded;
		private TurnPlanner planner;
		/// <summary>
		/// Returns the kind stored in the unit slot, or Option0 when the slot has not been attached
		/// yet or holds no kind.
		/// </summary>
		public Kind GetInputHandler()
		{
			if (!(unitSlot != null) || !unitSlot.KindSlot.IsSet(unitSlot))
			{
				return Kind.Option0;
			}
			return unitSlot.KindSlot.Get(unitSlot);
		}
		public PlayScene(TrackMap map, SaveCode saveCode): base(map, saveCode)
		{
		}
		public override void Serialize(ref LqBuffer buffer)
		{
			// slotSender is created in Initialize, so Initialize must run before Serialize or a
			// null sender is pushed.
			base.Serialize(ref buffer);
			buffer.Push(slotSender);
		}
		public override void Initialize()
		{
			base.Initialize();
			// The getter and setter give the sync layer access to the private unitSlot field. The
			// setter is the only other place unitSlot is assigned, so a scene that was not started
			// stays without a slot until a sync arrives.
			slotSender = NetSerializers.CreateSender<UnitSlot>(Priority.High, owner => (owner as PlayScene).unitSlot, delegate(Context owner, UnitSlot slot)
			{
				(owner as PlayScene).unitSlot = slot;
			}, FindById);
		}
		protected override bool IsIntroSkipped()
		{
			return true;
		}
		protected override void AttachChildren(bool starting)
		{
			base.AttachChildren(starting);
			// A new slot is only created on a fresh start; otherwise the synced one is kept.
			if (starting)
			{
				unitSlot = new UnitSlot();
				AddChild(unitSlot);
			}
		}
		public void AssignUnit(UnitProperty unit)
		{
			// Only a managed previous unit is destroyed; an unmanaged one is just dropped from the
			// slot. Assigning Unit also removes the slot from its unitSender.
			UnitProperty previous = unitSlot.Unit;
			if (previous != null && previous.Managed)
			{
				previous.Destroy(false);
			}
			unitSlot.Unit = unit;
		}
		protected override void OnSummary(LayerBlendGenerator generator)
		{
			// When the context is dirty, min and max are both 1, so target can only come from a
			// 1..1 range; otherwise the range is 2..7.
			int min = GameContext.GetCurrent().IsDirty ? 1 : 2;
			int max = ((GameContext.GetCurrent().IsDirty ? 1 : 7));
			// Option6 stages always get a border; the seeded check below only applies to outdoor
			// stages with no stored kind.
			if (Biome == Kind.Option6)
			{
				generator.Bordered = true;
				return;
			}
			if (BiomeExtensions.IsOutdoor(CurrentBiome) && !unitSlot.KindSlot.IsSet(this))
			{
				// The seed mixes the mode seed with 899 plus the biome, so each run and biome pair
				// gets its own fixed target.
				int target = new Loader((ulong)GetModeSetting().GetSeed(), (ulong)(uint)(899 + (int)CurrentBiome)).NextIntInRange(min, max);
				PlayerProgress progress = ClearJobs();
				// Integer halving: ActionIndex 29 and ProgressLevel 20 give step 4. With target 4,
				// step 4 borders by equality, step 5 borders because it is past the target and a
				// multiple of 5, and step 6 does not.
				int step = (ActionIndex - progress.ProgressLevel) / 2;
				if (step == target || (target < step && step % 5 == 0))
				{
					ActiveBolt.GetHeadPosition();
					generator.Bordered = true;
				}
			}
		}
		protected override global::Rendering.LevelBase ProcessJob(global::Rendering.LevelBase level)
		{
			// Every UnitProperty on the level is pointed back at this scene. The level passed in
			// is returned, not the value from base.
			base.ProcessJob(level);
			for (int column = 0; column < level.GetColumns(); column++)
			{
				for (int row = 0; row < level.GetRows(); row++)
				{
					UnitProperty unit;
					if (ObjectLookup.TryCast<UnitProperty, SceneObject>(level.GetTiles()[column, row].Occupant, out unit))
					{
						unit.watcher = this;
					}
				}
			}
			return level;
		}
		protected override bool CanLogStatistics()
		{
			// Statistics are not logged during the stage switch (Recovering, Ending, Cancelled).
			return TryAdvance() != EndlessRougeScene.RunState.Ending && TryAdvance() != EndlessRougeScene.RunState.Cancelled && TryAdvance() != EndlessRougeScene.RunState.Recovering;
		}
		protected override void UpdateFrame(UpdateContext context)
		{
			GameContext.GetCurrent();
			// A planner is built lazily, once per switch. Outdoor stages with no stored kind plan
			// an Option6 stage. An Option6 stage plans the stored kind, or Option1 when none is
			// stored. Other stages get no planner. The target is the new ForestLevel's Tunnel.
			if (planner == null)
			{
				if (BiomeExtensions.IsOutdoor(CurrentBiome) && !unitSlot.KindSlot.IsSet(this))
				{
					ForestLevel forest = new ForestLevel(Kind.Option6);
					planner = new TurnPlanner(Kind.Option6, GetModeSetting(), forest, forest.Tunnel, this);
				}
				else if (Biome == Kind.Option6)
				{
					Kind nextKind = unitSlot.KindSlot.GetOrDefault2(Kind.Option1, this);
					ForestLevel forest = new ForestLevel(nextKind);
					planner = new TurnPlanner(nextKind, GetModeSetting(), forest, forest.Tunnel, this);
				}
			}
			switch (TryAdvance())
			{
				case EndlessRougeScene.RunState.Placing:
				{
					// Outside Option6, the unit is blown up once the bolt head passes its X. Its
					// mesh and motion are read for the explosion before Destroy, and then the slot
					// is cleared.
					if (CurrentBiome != Kind.Option6 && unitSlot != null && unitSlot.Unit != null && ActiveBolt != null && ActiveBolt.GetHeadPosition().X > unitSlot.Unit.WorldPosition.X)
					{
						UnitProperty unit = unitSlot.Unit;
						AddChild(new ModelExplosion(unit.RenderState.GetMesh(), unit.WorldPosition, unit.Velocity(), unit.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));
						unit.Destroy(false);
						unitSlot.Unit = null;
					}
					break;
				}
				case EndlessRougeScene.RunState.Approaching:
				{
					TrackPiece waterTrack = unitSlot.Unit?.GetWaterEntity();
					// The switch starts only when the stop timer is idle, the unit's water track
					// is linked to a rail but disabled, and a planner exists.
					if (!StopTimer.IsRunning && waterTrack?.ConnectedRail != null && waterTrack.IsDisabled && planner != null)
					{
						foreach (MilkWagon wagon in ActiveBolt.EnumerateWagons<MilkWagon>())
						{
							wagon.Reset();
						}
						waterChainEnd = unitSlot.Unit.SpawnWaterChain(4, ActiveBolt);
						SetState(EndlessRougeScene.RunState.Recovering);
						Screens.TileMap lastPart = Map.GetMapParts().Last();
						// The new part starts right after the last one: a last part at OffsetX 120
						// with width 35 gives offset 155.
						int offset = lastPart.OffsetX + lastPart.GetWidth();
						// Joins the planner thread so that Layout and Result are no longer being
						// written while they are used here and in Ending.
						planner.Wait();
						Screens.TileMap part = new Screens.TileMap(offset, planner.Layout, (Screens.TileMap)null, planner.Layout.GetSpawnRadius());
						part.Suppressed = true;
						part.UpdateTiles();
						Map.AddMapPart(part);
						ClearJobs();
						ActionQueue.Reset();
						ActiveBolt.SetTargetSpeed(0.4f);
						// Setting ProgressLevel to the same ActionIndex restarts OnSummary's step
						// count at 0.
						ActionIndex = 1000;
						ClearJobs().ProgressLevel = ActionIndex;
						// Returning skips base.UpdateFrame for this frame.
						return;
					}
					break;
				}
				case EndlessRougeScene.RunState.Recovering:
				{
					// The test waits until the stop target is above the last car index; with 5
					// cars it must exceed 4.
					if (ActiveBolt.GetStopTarget() > ActiveBolt.GetCarCount() - 1)
					{
						base.GetInputHandler().BeginAction(context, (ISceneNode)null);
						ActiveBolt.SetTargetSpeed(0.9f);
						// Links tracks outward from the planned stage's tunnel. conveyorAdded is
						// reset so that Ending adds exactly one conveyor.
						LinkTrackFromUnit(planner.Target);
						SetState(EndlessRougeScene.RunState.Ending);
						conveyorAdded = false;
					}
					break;
				}
				case EndlessRougeScene.RunState.Ending:
				{
					foreach (global::Effects.Train train in Map.Tracks)
					{
						train.RefreshWagons();
					}
					// The first frame past the unit's X plus 2 adds the conveyor. Later frames
					// past that point append the planned map and finish the switch, so these are
					// two separate frames.
					if (ActiveBolt.GetHeadPosition().X > unitSlot.Unit.WorldPosition.X + 2f)
					{
						if (!conveyorAdded)
						{
							AddChild(new Conveyor(new Vector3(0f, 0f, -100f)));
							conveyorAdded = true;
						}
						else
						{
							Screens.TileMap lastPart = Map.GetMapParts().Last();
							// Appends planner.Result, the map built on the planner thread, after
							// the last part, and makes its Hub the only end tile.
							Screens.TileMap part = new Screens.TileMap(lastPart.OffsetX + lastPart.GetWidth(), planner.Result, (Screens.TileMap)null, planner.Result.GetSpawnRadius());
							part.Suppressed = true;
							part.UpdateTiles();
							Map.AddMapPart(part);
							ActionQueue.LastFrame = part;
							endTiles.Clear();
							endTiles.Push(part.FindTile<Hub>());
							// The shift is truncated toward zero: a target at X 160.7 and a unit
							// at X 120.2 move the active level by 40.
							int shift = (int)(planner.Target.WorldPosition.X - unitSlot.Unit.WorldPosition.X);
							Map.SetActiveLevel(Map.GetActiveLevel() + shift);
							AddChild(new DamageFlashTrigger());
							SetState(EndlessRougeScene.RunState.Cancelled);
							ActiveBolt.SetTrainClass(planner.Target.GetLayer());
							ClearRefreshFlags(context);
						}
					}
					break;
				}
				case EndlessRougeScene.RunState.Cancelled:
				{
					// Waits until the last track in the bolt's chain is disabled before swapping
					// the stage.
					TrackPiece lastTrack = Map.GetTrackChain(ActiveBolt, (TrackPiece)null).Last();
					if (lastTrack.IsDisabled)
					{
						ActiveBolt.SetCurrentSpeed(ActiveBolt.GetHeadPosition().X);
						ActiveBolt.RecordHeadSpeed();
						ActiveBolt.SetTargetSpeed(0f);
						// A stored kind means Option6 is ending, so the run resumes that kind, clears
						// it and moves Biome on. Otherwise the current Biome is stored and Option6
						// starts, so Option6 alternates with themed stages.
						if (unitSlot.KindSlot.IsSet(this))
						{
							CurrentBiome = (Kind)unitSlot.KindSlot;
							unitSlot.KindSlot.Revert(this);
							Biome = BiomeExtensions.NextBiome(CurrentBiome);
							AddChild(new AchievementTrigger());
						}
						else
						{
							unitSlot.KindSlot.Set(Biome, this);
							CurrentBiome = Kind.Option6;
							Biome = Kind.Option6;
							AddChild(new AchievementSync(Kind.Option6));
						}
						CaptureScreenshot(false);
						// The new stage's unit is looked up in the newest map part; it can be
						// absent, so watcher is set only when one is found.
						unitSlot.Unit = Map.GetMapParts().Last().FindTile<UnitProperty>();
						if (unitSlot.Unit != null)
						{
							unitSlot.Unit.watcher = this;
						}
						// Clearing the planner lets the next UpdateFrame plan the following
						// switch.
						planner = null;
						ActiveBolt.ReleaseBrakes();
						ActiveBolt.SetTargetSpeed(0f);
						DayTimer.Stop();
						DayTimer.Start();
						WeatherTriggered = true;
						SetRootTile(lastTrack);
						PrepareTileBelow();
						CompleteTurn();
						RaiseEvent(EndlessRougeScene.RunEvent.Idle);
						Vector3 conveyorPosition = lastTrack.WorldPosition + new Vector3(0f, -5f, 0f);
						ActiveBolt.ScheduleRefresh();
						AddChild(new Conveyor(conveyorPosition));
						SetState(EndlessRougeScene.RunState.Waiting);
						SetIsLive(true);
						RaiseEvent(EndlessRougeScene.RunEvent.UpdateSummary);
						GetPathLength();
						// Spacing is three less than the value TryAdvanceMapPart returns.
						TrackUsageTask.Spacing((float)(TryAdvanceMapPart() - 3));
						ClearRefreshFlags(context);
						// The check keeps TrackUsageTask from being queued twice across stage
						// switches.
						if (!EventQueue.ContainsTask(TrackUsageTask))
						{
							EventQueue.AddTask(TrackUsageTask);
						}
						base.GetInputHandler().BeginAction(context, EventQueue.PickTask(GetModeSetting().ForObject(this, ActionIndex), context));
					}
					break;
				}
			}
			base.UpdateFrame(context);
		}
		protected override void OnRouteBuilt()
		{
			// Only when progress is mastered, fuses are placed above and below the route's track
			// pieces, at most one of each per eligible track.
			if (ActiveBolt != null)
			{
				PlayerProgress progress = ClearJobs();
				if (progress != null && progress.IsMastered())
				{
					List<TrackPiece> chain = Map.GetTrackChain(ActiveBolt, (TrackPiece)null);
					int sinceLast = 0;
					foreach (TrackPiece track in chain)
					{
						// sinceLast is checked before it is incremented, so the first candidate is
						// the fourth track (index 3). After a placement it restarts at 1, so the
						// next candidate is three tracks later. If neither spot fits, the next
						// track is tried at once.
						if (sinceLast > 2)
						{
							bool placed = false;
							DynamiteFuse fuse = new DynamiteFuse(track);
							if (Map.CanPlaceOnPart(fuse, track.WorldPosition + new Vector3(0f, 1f, 0f), true, false, (Worker)null))
							{
								placed = true;
								AddChild(fuse);
								// A fresh fuse is made after the first one is added, so the lower
								// spot never reuses the added child.
								fuse = new DynamiteFuse(track);
							}
							if (Map.CanPlaceOnPart(fuse, track.WorldPosition + new Vector3(0f, -1f, 0f), true, false, (Worker)null))
							{
								placed = true;
								AddChild(fuse);
							}
							if (placed)
							{
								sinceLast = 0;
							}
						}
						sinceLast++;
					}
				}
			}
		}
		/// <summary>
		/// Builds the boards and map for the next stage. PrepareLayout runs once synchronously so
		/// Layout and Boards exist at once, then again on a background thread before generation.
		/// </summary>
		private class TurnPlanner
		{
			private Kind biome;
			private SaveCode saveCode;
			private System.Threading.Thread thread;
			public UnitProperty Target;
			public PlayScene Owner = null;
			private ControlBase sourceChunk;
			public System.Threading.Tasks.Task<global::Rendering.LevelBase> PendingResult = null;
			public WeightedGrid Layout;
			public ControlBase[] Boards;
			public global::Rendering.LevelBase Result;
			public TurnPlanner(Kind biome, SaveCode saveCode, ControlBase sourceChunk, UnitProperty target, PlayScene owner)
			{
				this.biome = biome;
				this.saveCode = saveCode;
				this.sourceChunk = sourceChunk;
				Target = target;
				Owner = owner;
				this.PrepareLayout();
				GameContext context = GameContext.GetCurrent();
				// The captured GameContext is installed on the worker thread before any layout
				// work.
				thread = new System.Threading.Thread(delegate()
				{
					GameContext.SetCurrent(context);
					this.PrepareLayout();
					// Generation waits, polling every 100 ms, while the message pump is paused.
					while (MessagePump.Paused)
					{
						System.Threading.Thread.Sleep(100);
					}
					// Uses one worker fewer than ParallelMapBuilder.WorkerCount but at least one:
					// 8 gives 7 and 1 gives 1. If no generator is returned, Result stays unset.
					MapGenerator generator = GenerationWorker.RunParallel(System.Math.Max(1, ParallelMapBuilder.WorkerCount - 1), () => this.CreateGenerator());
					if (generator == null)
					{
						return;
					}
					this.Result = generator.BuildMap();
				});
				// A background thread does not keep the process alive on exit.
				thread.IsBackground = true;
				thread.Start();
			}
			public void Wait()
			{
				thread.Join();
			}
			private MapGenerator CreateGenerator()
			{
				Rendering.Tower tower = new Rendering.Tower(Layout.GetRows());
				tower.SetTargetingHandler(CellRules.SetDefaults);
				tower.Level = saveCode.GetVariant();
				// The tower is configured from the save variant and biome. Ammo is its rank minus
				// 2, and buffing is enabled only for Option6.
				tower.Range = 35;
				tower.State = biome;
				tower.SetIsFiring(true);
				tower.SetIsUpgrading(true);
				tower.SetAmmo(tower.Rank - 2);
				tower.SetIsSniping(true);
				tower.SetIsSlowing(true);
				tower.SetIsStunning(false);
				tower.SetIsBuffed(biome == Kind.Option6);
				tower.ApplyUpgrade();
				return new MapGenerator(saveCode.GetSeed(), Boards, tower, Layout);
			}
			private void PrepareLayout()
			{
				int entryRow;
				// Scans the source chunk's right-most column from the top for the first
				// TrackPiece; if there is none, entryRow ends up as the chunk height.
				for (entryRow = 0; entryRow < sourceChunk.Height() && !(sourceChunk.ContentAt(sourceChunk.Width() - 1, entryRow) is TrackPiece); entryRow++)
				{
				}
				Layout = new WeightedGrid(biome, sourceChunk.Width(), sourceChunk.Height(), entryRow);
				// The dictionary indexer throws if a right-edge cell has no region, so every row
				// of the last column must be present.
				Dictionary<GridPoint2, Rendering.Tile> neighbors = sourceChunk.Neighbors.BuildRegions(false, true, 5, false);
				for (int row = 0; row < sourceChunk.Height(); row++)
				{
					Layout.Tiles.Add(neighbors[new GridPoint2(sourceChunk.Width() - 1, row)]);
				}
				foreach (Rendering.Tile tile in (Layout.Tiles))
				{
					tile.Anchor.X = (Scalar)0.5f;
					tile.SetLocation(tile.Anchor);
				}
				Layout.PlaceChunk(sourceChunk, true);
				// Boards are ordered as a 4x3 start board, then the seeded segments, then the
				// owner's start chunk. The start board has track along row 1, ending in a TrackEnd
				// in the last column.
				List<ControlBase> boards = new List<ControlBase>();
				ControlBase start = new ControlBase(4, 3, true, Kind.Option0);
				start.IsDirty(true);
				start.Overlay.X = (Scalar)0;
				start.ScrollX(1);
				start.ScrollY(0);
				Character character = new Character(biome);
				start.PlaceContentAt(2, 2, character);
				start.TileAt(2, 2).SetActive(false);
				// Option6 boards get the character without a pit wall.
				if (biome != Kind.Option6)
				{
					start.PlaceContentAt(1, 2, new PitWallWrapper(character));
					start.TileAt(1, 2).SetActive(false);
				}
				for (int column = 0; column < start.Width() - 1; column++)
				{
					start.PlaceContentAt(column, 1, new TrackPiece());
				}
				start.PlaceContentAt(start.Width() - 1, 1, new TrackEnd());
				boards.Add(start);
				// Segments use their own Loader stream (1000002 plus the biome), apart from
				// OnSummary's stream.
				boards.AddRange(EndlessRougeScene.BuildSegments(biome, new Loader((ulong)saveCode.GetSeed(), 1000002ul + ((uint)biome)), saveCode.GetVariant()));
				boards.Add(Owner.BuildStartChunk(biome, true));
				Boards = boards.ToArray();
			}
		}
		public override bool TryFinishRoute(TrackMap map)
		{
			// The route counts as finished once the unit's water track is linked to a rail; base
			// is used only otherwise.
			TrackPiece waterTrack = unitSlot.Unit?.GetWaterEntity();
			global::Effects.Train rail;
			if ((object)waterTrack == null)
			{
				rail = null;
			}
			else
			{
				rail = waterTrack.ConnectedRail;
			}
			if ((object)rail != null)
			{
				return true;
			}
			return base.TryFinishRoute(map);
		}
		public override bool IsBoltNearRoot()
		{
			TrackPiece waterTrack = unitSlot.Unit?.GetWaterEntity();
			// Near means the linked water track lies within 1 unit of the bolt head.
			if ((object)waterTrack?.ConnectedRail != null && Vector3.Distance(waterTrack.WorldPosition, ActiveBolt.GetHeadPosition()) < 1f)
			{
				return true;
			}
			return base.IsBoltNearRoot();
		}
		public override void Prepare(UpdateContext context)
		{
			base.Prepare(context);
			if (TryAdvance() == EndlessRougeScene.RunState.Cancelled)
			{
				Screens.TileMap lastPart = context.Input.GetMapParts().Last();
				// Only a last part that is not yet suppressed is cleared, so this runs once per
				// part.
				if (!lastPart.Suppressed)
				{
					lastPart.Suppressed = true;
					lastPart.ClearSegments();
				}
			}
			if (TryAdvance() == EndlessRougeScene.RunState.Recovering)
			{
				ActiveBolt.GetTender().StopEffects();
			}
			if (TryAdvance() == EndlessRougeScene.RunState.Approaching)
			{
				ActiveBolt.crashWarningMuted = true;
			}
			if (TryAdvance() == EndlessRougeScene.RunState.Ending)
			{
				GameContext.GetCurrent().GetRenderer().SetOverviewMode(false);
				return;
			}
			GameContext.GetCurrent().GetRenderer().SetOverviewMode(false);
		}
		private void LinkTrackFromUnit(UnitProperty unit)
		{
			int appended = 0;
			// The set compares by reference. It starts with null so that missing tracks count as
			// visited.
			HashSet<TrackPiece> visited = new HashSet<TrackPiece>(IdentityComparer<TrackPiece>.Instance);
			TrackPiece current = unit.GetWaterEntity();
			current.SetEnds(PairFactory.Create(TrackPiece.Direction.Left, TrackPiece.Direction.Right));
			GridPoint2 cell = TrackMap.ToTile(current.WorldPosition);
			ActiveBolt.TryAppendCar(current, true, true);
			visited.Add((TrackPiece)null);
			visited.Add(current);
			// Each step moves to the first unvisited neighbor, tried in the order right, left, +Y,
			// -Y. The walk stops when all four are visited or missing.
			for (;;)
			{
				TrackPiece next;
				next = Map.GetTrackAt(new GridPoint2(cell.X + 1, cell.Y));
				if (!visited.Add(next))
				{
					next = Map.GetTrackAt(new GridPoint2(cell.X - 1, cell.Y));
					if (!visited.Add(next))
					{
						next = Map.GetTrackAt(new GridPoint2(cell.X, cell.Y + 1));
						if (!visited.Add(next))
						{
							next = Map.GetTrackAt(new GridPoint2(cell.X, cell.Y - 1));
							if (!visited.Add(next))
							{
								break;
							}
						}
					}
				}
				if (Map.LinkTracks(next, current))
				{
					next.TryPlaceRail(current.ConnectedRail, false);
				}
				// Besides the starting track, only the first three tracks reached get a car
				// appended.
				if (appended++ < 3)
				{
					ActiveBolt.TryAppendCar(next, true, true);
				}
				current = next;
				cell = TrackMap.ToTile(current.WorldPosition);
				// Each track reached is made fixed and unselectable; the starting track is not.
				current.Selectable = false;
				current.IsFixed = true;
			}
		}
		protected override ControlBase BuildEndSegment()
		{
			if (CurrentBiome == Kind.Option6)
			{
				// Option6 stages end with a start chunk. The content at (1,2), where
				// BuildStartChunk puts its Hub, is pushed as an end tile after a cast to
				// TrackPiece.
				ControlBase chunk = this.BuildStartChunk(Kind.Option6, false);
				endTiles.Push(chunk.ContentAt(1, 2) as TrackPiece);
				return chunk;
			}
			return base.BuildEndSegment();
		}
		protected override void UpdateDisplay(UpdateContext context)
		{
			base.UpdateDisplay(context);
		}
		private ControlBase BuildStartChunk(Kind kind, bool showCharacter)
		{
			// The chunk is 3 wide and 4 high. Row 2 holds track, Hub and TrackEnd; row 3 holds the
			// character, plus a pit wall at column 0 outside Option6.
			ControlBase chunk = new ControlBase(3, 4, true, Kind.Option0);
			chunk.ScrollY(2);
			chunk.PlaceContentAt(0, 2, new TrackPiece(true, false));
			chunk.PlaceContentAt(1, 2, new Hub(null));
			chunk.PlaceContentAt(2, 2, new TrackEnd());
			Character character = new Character(kind);
			if (kind != Kind.Option6)
			{
				PitWallWrapper wall = new PitWallWrapper(character);
				chunk.PlaceContentAt(0, 3, wall);
				chunk.TileAt(0, 3).SetActive(false);
				chunk.TileAt(2, 3).SetActive(false);
			}
			// The marker is shown when asked for or in Mode.Option4, but never once the scene is
			// live.
			if (showCharacter || GetModeSetting().GetVariant() == Contracts.Mode.Option4)
			{
				if (!GetIsLive())
				{
					character.ShowMarker();
				}
			}
			chunk.PlaceContentAt(1, 3, character);
			chunk.TileAt(1, 3).SetActive(false);
			chunk.IsDirty(true);
			// The chunk is offset to 35 minus its width, which is 32 for this 3-wide chunk.
			chunk.Overlay.X = (Scalar)(35 - chunk.Width());
			return chunk;
		}
		/// <summary>
		/// Synced holder for the current unit and the stored kind that decides which stage comes
		/// next. Its fields are created in Initialize, so Unit must not be set and Serialize must
		/// not run before that.
		/// </summary>
		public class UnitSlot : Context
		{
			private Sender unitSender;
			public TrackedValue<Kind> KindSlot;
			private UnitProperty unit;
			public UnitProperty Unit
			{
				get
				{
					return unit;
				}
				set
				{
					// Each assignment first removes this slot from unitSender, even when the new
					// value is the same unit.
					unitSender.Remove(this);
					unit = value;
				}
			}
			public override void Serialize(ref LqBuffer buffer)
			{
				// Writes Slots, unitSender and KindSlot in that order, without calling base.
				buffer.Push(Slots);
				buffer.Push(unitSender);
				buffer.Push(KindSlot);
			}
			public override void Initialize()
			{
				base.Initialize();
				unitSender = NetSerializers.CreateSender<UnitProperty>(Priority.High, owner => (owner as UnitSlot).unit, delegate(Context owner, UnitProperty value)
				{
					(owner as UnitSlot).unit = value;
				}, FindById);
				// KindSlot starts unset, so GetInputHandler returns Option0 until a kind is
				// stored.
				KindSlot = LqFactory.Create<Kind>(Priority.High);
			}
			public UnitSlot(): base(Switch.On)
			{
			}
		}
	}
}
