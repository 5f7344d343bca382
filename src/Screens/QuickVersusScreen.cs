/*
 * Runs a two-team versus level in which each team's train sits on its own lane, the second shifted
 * by teamOffset, and heads for its own goal piece. StartGame is called repeatedly and steps
 * through setupStep. It alternates between queueing generators and waiting on TryAdvance, and its
 * last build step creates both trains, their track, cannon wagons aimed at each other and the
 * goals. Workers are tied to a train through trainByObject, filled on spawn, on placement or
 * lazily in CreateEntity. Each frame UpdateTeamTrain speeds up a train whose goal is linked to it,
 * and HasFinished, GetLeadingTeam and the status board read that same goal and train state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using Wagons;
using Wagons2;
using Effects;
using Train = Effects.Train;

namespace Screens;
public class QuickVersusScreen : Effects.LevelBase
{
	private List<TargetBlock> targetBlocks;

	/// <summary>
	/// Offset from the first lane to the second: the second train's track, workers, barriers and
	/// goal all sit at the first lane's cell plus this value.
	/// </summary>
	private readonly GridPoint2 teamOffset = new GridPoint2(ErosionGenerator.Scale, 11);

	/// <summary>
	/// Keyed by reference identity, it holds each worker's team train. Once set, an entry is kept,
	/// and CreateEntity answers from it before falling back to the Y position.
	/// </summary>
	private Dictionary<SceneObject, Train> trainByObject = new Dictionary<SceneObject, Train>(IdentityComparer<SceneObject>.Instance);

	/// <summary>
	/// Biome weights for later sections. StartGame seeds one kind at weight 1, OnActionChanged adds
	/// kinds, and SetIsGameOver drops a picked kind to 0.5.
	/// </summary>
	private WeightedTable<Kind> biomeTable = new WeightedTable<Kind>();

	private Sender firstTrainSender;

	private Sender secondTrainSender;

	private Sender secondGoalSender;

	private Sender firstGoalSender;

	private Sender spareSender;

	private Train firstTrain;

	private Train secondTrain;

	private TrackPiece firstGoal;

	private TrackPiece secondGoal;

	private ControlBase finishChunk;

	private ControlBase startChunk;

	private bool statisticsRecorded;

	private const int LevelLength = 20;

	private int defaultLength = 20;

	private bool pathsBuilt;

	private bool firstWinRecorded;

	private bool secondWinRecorded;

	/// <summary>
	/// Progress of StartGame: steps 1, 3, 5 and 7 do work, steps 2, 4, 6 and 8 wait on TryAdvance,
	/// and step 9 means done.
	/// </summary>
	private int setupStep;

	private const float MaxGoalSpeed = 2f;

	public override int GetPlayerCount()
	{
		return 2;
	}

	public override int GetTeamCount()
	{
		return GetWinningTeam();
	}

	public override void Serialize(ref LqBuffer q)
	{
		q.PushAll(firstGoalSender, secondGoalSender, spareSender, firstTrainSender, secondTrainSender, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, (Sender)Slot);
	}

	public QuickVersusScreen(TrackMap q, SaveCode r)
		: base(q, r)
	{
		AnalyticsId = WagonKind.Versus;
	}

	private void UpdateStatusText()
	{
		if (Board == null)
		{
			return;
		}
		if (firstTrain == null || secondTrain == null)
		{
			return;
		}
		int num = ErosionGenerator.Scale;
		// The first train's X is shifted by ErosionGenerator.Scale, the same X shift as
		// teamOffset, so both lanes compare on one scale, each measured from the active level.
		float num2 = firstTrain.GetHeadPosition().X + (float)num - Map.GetActiveLevel();
		float num3 = secondTrain.GetHeadPosition().X - Map.GetActiveLevel();
		string status;
		// Within 0.5 the board shows one shared value: 12.3 against 12.6 differs by 0.3, so it
		// shows 12.3. Otherwise it shows the gap to whichever team is ahead.
		if (Math.Abs(num2 - num3) < 0.5f)
		{
			status = string.Format(Strings.GetText(Strings.Instance.BothTeamsAtXm), $"{num2:0.0}");
		}
		else
		{
			status = ((!(num2 > num3)) ? string.Format(Strings.GetText(Strings.Instance.TopTeamLeadingWithXm), $"{num3 - num2:0.0}") : string.Format(Strings.GetText(Strings.Instance.BottomTeamLeadingWithXm), $"{num2 - num3:0.0}"));
		}
		string[] q2 = new string[2]
		{
			GetModeSetting().ToString(),
			status
		};
		Board.SetTexts(q2);
		q2 = new string[2]
		{
			Strings.GetText(Strings.Instance.Seed).ToUpperInvariant(),
			Strings.GetText(Strings.Instance.Status).ToUpper()
		};
		Board.SetShadowTexts(q2);
	}

	public override GameEngine.GameMode GetGameMode()
	{
		return GameEngine.GameMode.QuickVS;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// Needs firstTrain, so it assumes setup has already created the trains. The introduction
		// is given that train's first cannon wagon.
		Checkpoint = new PvpIntroduction(ActiveLayer, firstTrain.FindFirstWagon<CannonWagon>());
		AddChild(Checkpoint);
	}

	protected override float GetDelayFor(int q)
	{
		return 0.08f;
	}

	private GridPoint2 GetSpawnCell(int q)
	{
		// The origin is the start chunk's first tile, truncated to whole cells. Indices 2 and 3
		// stand at x 10 and 11, row 1, on the first lane, and indices 0 and 1 stand at the same
		// spots on the second lane, shifted by teamOffset.
		Vector3 position = ((SceneNode)startChunk.TileAt(0, 0)).Position2;
		int x = (int)position.X;
		int y = (int)position.Y;
		GridPoint2 origin = new GridPoint2(x, y);
		switch (q)
		{
		case 2:
			return origin + new GridPoint2(10, 1);
		case 3:
			return origin + new GridPoint2(11, 1);
		case 0:
			return origin + new GridPoint2(10 + teamOffset.X, teamOffset.Y + 1);
		case 1:
			return origin + new GridPoint2(11 + teamOffset.X, teamOffset.Y + 1);
		default:
			return origin;
		}
	}

	public override Worker SpawnUnit(int q, int r, Controller s)
	{
		GridPoint2 cell = GetSpawnCell(q);
		// Spawn indices collapse to two teams: 1 and below become team 0, and 2 and above become
		// team 1. Team 1 is tied to firstTrain, matching the first-lane cells of indices 2 and 3.
		if (q <= 1)
		{
			q = 0;
		}
		else if (q >= 2)
		{
			q = 1;
		}
		Worker worker = new Worker(q, r, s, -1);
		PlaceUnit(worker, cell.X, cell.Y);
		if (q == 1)
		{
			trainByObject[worker] = firstTrain;
		}
		else
		{
			trainByObject[worker] = secondTrain;
		}
		return worker;
	}

	public override void Initialize()
	{
		// Each sender reads and writes one field through the cast owner and resolves references
		// with FindById.
		firstTrainSender = NetSerializers.CreateSender<Train>(Priority.High, (Context owner) => ((QuickVersusScreen)owner).firstTrain, (Context owner, Train value) => ((QuickVersusScreen)owner).firstTrain = value, this.FindById);
		secondTrainSender = NetSerializers.CreateSender<Train>(Priority.High, (Context owner) => ((QuickVersusScreen)owner).secondTrain, (Context owner, Train value) => ((QuickVersusScreen)owner).secondTrain = value, this.FindById);
		firstGoalSender = NetSerializers.CreateSender<TrackPiece>(Priority.High, (Context owner) => ((QuickVersusScreen)owner).firstGoal, (Context owner, TrackPiece value) => ((QuickVersusScreen)owner).firstGoal = value, this.FindById);
		secondGoalSender = NetSerializers.CreateSender<TrackPiece>(Priority.High, (Context owner) => ((QuickVersusScreen)owner).secondGoal, (Context owner, TrackPiece value) => ((QuickVersusScreen)owner).secondGoal = value, this.FindById);
		base.Initialize();
	}

	/// <summary>
	/// Builds optional obstacle chunks for biome q from the loader: a one-row front chunk and a
	/// chunk of 1 to 3 animal rows (always 1 for Option4, since NextIntBelow(1) + 1). Each chunk
	/// joins r on its own coin flip, and the return is their total width. Other kinds build nothing
	/// and return 0.
	/// </summary>
	private int AddBiomeChunks(Kind q, List<ControlBase> r, Loader s)
	{
		int num = 0;
		ControlBase jk = null;
		ControlBase jk2 = null;
		switch (q)
		{
		case Kind.Option1:
			jk = new ControlBase(2, 1, true, Kind.Option0);
			jk.AddContentAt(0, 0, new Bandit(Kind.Option1));
			jk.AddContentAt(1, 0, new Bandit(Kind.Option1));
			int num2 = s.NextIntBelow(3) + 1;
			jk2 = new ControlBase(2, num2, true, Kind.Option0);
			for (int i = 0; i < num2; i++)
			{
				jk2.AddContentAt(0, i, new Cow());
				jk2.AddContentAt(1, i, new Cow());
			}
			break;
		case Kind.Option3:
			jk = new ControlBase(1, 1, true, Kind.Option0);
			jk.AddContentAt(0, 0, new RockTile(Kind.Option3));
			int num3 = s.NextIntBelow(3) + 1;
			jk2 = new ControlBase(1, num3, true, Kind.Option0);
			for (int j = 0; j < num3; j++)
			{
				jk2.AddContentAt(0, j, new Walrus());
			}
			break;
		case Kind.Option2:
			jk = new ControlBase(2, 1, true, Kind.Option0);
			jk.AddContentAt(0, 0, new Bandit(Kind.Option2));
			jk.AddContentAt(1, 0, new Bandit(Kind.Option2));
			int num4 = s.NextIntBelow(3) + 1;
			jk2 = new ControlBase(2, num4, true, Kind.Option0);
			for (int k = 0; k < num4; k++)
			{
				jk2.AddContentAt(0, k, new CamelCreature(Kind.Option2));
				jk2.AddContentAt(1, k, new CamelCreature(Kind.Option2));
			}
			break;
		case Kind.Option4:
			jk = new ControlBase(1, 1, true, Kind.Option0);
			jk.SetTile(0, 0, new CraterTile(Kind.Option4, new GridPoint2(0, 0), false, 0));
			jk.AddContentAt(0, 0, new BlobCreature());
			int num5 = s.NextIntBelow(1) + 1;
			jk2 = new ControlBase(2, num5, true, Kind.Option0);
			for (int l = 0; l < num5; l++)
			{
				jk2.AddContentAt(0, l, new Ghost());
				jk2.AddContentAt(1, l, new Ghost());
			}
			break;
		}
		// Both flips are drawn for every kind, so the number of values taken from the loader does
		// not depend on which chunks exist.
		bool addFirst = s.NextBool();
		bool addSecond = s.NextBool();
		if (addFirst && jk != null)
		{
			r.Add(jk);
			num += jk.Width();
		}
		if (addSecond && jk2 != null)
		{
			r.Add(jk2);
			num += jk2.Width();
		}
		return num;
	}

	private void BuildFinishChunk()
	{
		// Finish area of 3 by 2 cells, passed to a single-layer generator that is queued, not run
		// here. StartGame reads its tiles only after the following TryAdvance step.
		finishChunk = new ControlBase(3, 2, true, Kind.Option0);
		finishChunk.IsDirty(true);
		finishChunk.Overlay.X = (Scalar)15;
		finishChunk.ScrollY(0);
		finishChunk.ScrollX(0);
		finishChunk.TileAt(0, 1).Hidden = false;
		finishChunk.TileAt(1, 1).Hidden = false;
		finishChunk.TileAt(2, 1).Locked = false;
		ErosionGenerator generator = new ErosionGenerator();
		List<ControlBase> list = new List<ControlBase>();
		list.Add(finishChunk);
		generator.Layers = list.ToArray();
		generator.Rng = GameMode.CreateSink();
		generator.Converged = true;
		QueueAction(generator);
	}

	private void BuildStartChunk()
	{
		// Start area of 15 by 2 cells, queued like the finish chunk but with a repeating
		// generator. Step 7 of StartGame lays both lanes' track along its width.
		startChunk = new ControlBase(15, 2, true, Kind.Option0);
		startChunk.IsDirty(true);
		startChunk.Overlay.X = (Scalar)3;
		startChunk.ScrollX(0);
		startChunk.ScrollY(0);
		startChunk.TileAt(1, 1).Hidden = false;
		startChunk.TileAt(2, 1).Hidden = false;
		startChunk.TileAt(3, 1).Locked = false;
		startChunk.SetTile(14, 0, new Plant(Biome, new GridPoint2(14, 0), PropertyState.TreeOrigin.Planted));
		startChunk.SetTile(16, 0, new Game.Terrain.Rock(Biome, new GridPoint2(16, 0)));
		ErosionGenerator generator = new ErosionGenerator();
		List<ControlBase> list = new List<ControlBase>();
		list.Add(startChunk);
		generator.Size = 30;
		generator.Layers = list.ToArray();
		generator.Rng = GameMode.CreateSink();
		generator.Repeats = true;
		generator.Spread = 10;
		QueueAction(generator);
	}

	public void SetIsGameOver(bool q = false)
	{
		// Picks the next biome with a loader seeded by ActionIndex, then sets that kind's weight
		// to 0.5, half the weight kinds are added with, so a repeat is less likely. Finally it
		// queues a fresh generator.
		Loader loader = GameMode.ForObject(this, ActionIndex);
		Kind kind = biomeTable.PickFrom(loader);
		biomeTable.AddOrSet(kind, 0.5f);
		SetBiome(kind);
		AppendGenerator();
	}

	private void AppendGenerator()
	{
		ErosionGenerator generator = new ErosionGenerator();
		generator.Rng = GameMode.CreateSink();
		QueueAction(generator);
	}

	public override bool HasOpenSlots(TrackMap q)
	{
		// Counts workers by team (path id 0 or not) and by stateMachine.IsActive. A team is open
		// when it has exactly one inactive worker and no active one: one idle worker and none
		// active on path 0 returns true.
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		int num4 = 0;
		foreach (Worker pK in Map.GetUnits())
		{
			bool waiting = pK.stateMachine.IsActive();
			Train train = CreateEntity(pK.WorldPosition, pK);
			if (train.GetPathId() == 0)
			{
				if (waiting)
				{
					num3++;
				}
				else
				{
					num++;
				}
			}
			else if (waiting)
			{
				num4++;
			}
			else
			{
				num2++;
			}
		}
		if (num == 1 && num3 == 0)
		{
			return true;
		}
		if (num2 == 1 && num4 == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A worker may be placed only if no other waiting worker shares its team, an active worker on
	/// its team matches its Slots value, and that team has exactly one active worker.
	/// </summary>
	public override bool CanPlaceUnit(Worker q, TrackMap r)
	{
		// CreateEntity may record a team for an unmapped worker, so this check can change
		// trainByObject.
		Train team = CreateEntity(q.WorldPosition, q);
		if (team == null)
		{
			return false;
		}
		int num = 0;
		int num2 = 0;
		Train result = null;
		Train result2 = null;
		bool result3 = false;
		foreach (Worker unit in Map.GetUnits())
		{
			if (!unit.stateMachine.IsActive())
			{
				Train mFVar = CreateEntity(unit.WorldPosition, unit);
				if (mFVar.GetPathId() == 0)
				{
					result = mFVar;
					num++;
				}
				else
				{
					result2 = mFVar;
					num2++;
				}
				// The slot match is checked only against inactive workers. Any active worker other
				// than q on the same team rejects placement at once.
				if (team == mFVar && q.Slots.GetOrDefault2(-1, q) == unit.Slots.GetOrDefault2(-1, unit))
				{
					result3 = true;
				}
				continue;
			}
			if (q == unit)
			{
				continue;
			}
			if (CreateEntity(unit.WorldPosition, unit) == team)
			{
				return false;
			}
		}
		if (!result3)
		{
			return false;
		}
		if (num == 1 && team == result)
		{
			return true;
		}
		if (num2 == 1 && team == result2)
		{
			return true;
		}
		return false;
	}

	public override void OnUnitPlaced(Worker q)
	{
		// A worker without a team joins the smaller one: the larger group's train is chosen (a tie
		// picks the second group), and the new worker gets the first train in Map.Tracks that
		// differs from it. Every other unit must already be in trainByObject, or the lookup
		// throws.
		if (!trainByObject.ContainsKey(q))
		{
			int num = 0;
			int num2 = 0;
			Train mFVar = null;
			Train mFVar2 = null;
			foreach (Worker unit in Map.GetUnits())
			{
				if (!(unit == q))
				{
					Train mFVar3 = trainByObject[unit];
					if (mFVar3.GetPathId() == 0)
					{
						mFVar = mFVar3;
						num++;
					}
					else
					{
						mFVar2 = mFVar3;
						num2++;
					}
				}
			}
			// Two others on path 0 and one elsewhere picks the path-0 train, so the newcomer gets
			// the other train. With no other units obj is null, and the first track is used.
			Train obj = ((num > num2) ? mFVar : mFVar2);
			Train value = Map.Tracks.Find((Train i) => i != obj);
			trainByObject[q] = value;
		}
		base.OnUnitPlaced(q);
	}

	public override Train CreateEntity(Vector3 q, SceneObject r)
	{
		// An unmapped worker is given a team on first sight by its Y: above 10 is the second lane,
		// otherwise the first, and the choice sticks.
		if (r is Worker && !trainByObject.ContainsKey((Worker)r))
		{
			if (q.Y > 10f)
			{
				trainByObject[(Worker)r] = secondTrain;
			}
			else
			{
				trainByObject[(Worker)r] = firstTrain;
			}
		}
		if (r != null && trainByObject.ContainsKey(r))
		{
			return trainByObject[r];
		}
		if (q.Y > 10f)
		{
			return secondTrain;
		}
		return firstTrain;
	}

	public override bool HasFinished()
	{
		if (GetIsFinished())
		{
			return true;
		}
		if (firstTrain != null && secondTrain != null)
		{
			if (firstTrain.AllWagonsReady() || secondTrain.AllWagonsReady())
			{
				return true;
			}
			// A disabled goal ends the level. The statistic is scheduled once, for players whose
			// team equals GetLeadingTeam.
			if (firstGoal.IsDisabled || secondGoal.IsDisabled)
			{
				if (!statisticsRecorded)
				{
					statisticsRecorded = true;
					int team = GetLeadingTeam();
					int[] playerIds = GameApp.GetActiveScreen().GetPlayers().Where((PlayerInfo i) => i.Team == team).Select((PlayerInfo i) => i.PersistentId)
						.ToArray();
					StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.StationReachedVersus, StatisticsCategory.Add, 1f, null, playerIds);
				}
				return true;
			}
		}
		return false;
	}

	protected override float GetBaseValue()
	{
		if (firstTrain != null && secondTrain != null)
		{
			return Math.Max(firstTrain.GetHeadPosition().X, secondTrain.GetHeadPosition().X);
		}
		return 0f;
	}

	private int GetWinningTeam()
	{
		// Both trains are done and the other tender is wrecked too: treated as no winner, -1.
		if (firstTrain.AllWagonsReady() && secondTrain.GetTender().IsWrecked())
		{
			return -1;
		}
		if (secondTrain.AllWagonsReady() && firstTrain.GetTender().IsWrecked())
		{
			return -1;
		}
		if (secondTrain.AllWagonsReady())
		{
			return 1;
		}
		if (firstTrain.AllWagonsReady())
		{
			return 0;
		}
		return GetLeadingTeam();
	}

	private bool HasLeader()
	{
		return GetLeadingTeam() != -1;
	}

	private int GetLeadingTeam()
	{
		// With both goals linked, the train nearer its goal leads (first train gives 1, a tie
		// gives 0). With one goal linked, that goal's team leads. With none linked there is no
		// leader, -1.
		if (firstGoal.ConnectedRail != null && secondGoal.ConnectedRail != null)
		{
			if (Vector3.Distance(firstGoal.WorldPosition, firstTrain.GetHeadPosition()) < Vector3.Distance(secondGoal.WorldPosition, secondTrain.GetHeadPosition()))
			{
				return 1;
			}
			return 0;
		}
		if (firstGoal.ConnectedRail != null)
		{
			return 1;
		}
		if (secondGoal.ConnectedRail != null)
		{
			return 0;
		}
		return -1;
	}

	public override Type GetUnitType()
	{
		// Map type follows setup progress: uniform before any map part exists, merged until
		// StartGame step 7 has built the paths, and Voronoi after.
		if (Map.GetMapParts().GetCount() == 0)
		{
			return typeof(UniformGenerator.UniformMap);
		}
		if (!pathsBuilt)
		{
			return typeof(MergedMap);
		}
		return typeof(VoronoiGenerator.VoronoiMap);
	}

	public override void ShowHelp()
	{
		// Lays track along the first train's optimal path. Each empty cell first tries a
		// connection through the first unit, so at least one unit must exist. On failure the tile
		// is cleared (bridge material, rock property or tree, plus any track or material) and the
		// connection is retried without a unit. previous advances even if the retry fails.
		Map.RecomputeOptimalPaths();
		TrackPiece previous = null;
		foreach (GridPoint2 cell in Map.OptimalPaths[firstTrain])
		{
			TrackPiece track = Map.GetTrackAt(cell);
			if (track == null)
			{
				track = new TrackPiece();
				if (!Map.TryConnectTrack(track, Map.GetTileCenter(cell), Map.GetUnits()[0], previous, false))
				{
					WorldObject tile = Map.GetTileAt(cell);
					if (ObjectLookup.TryCast<CraterTile, WorldObject>(tile, out CraterTile crater))
					{
						if (crater.FindChild<BridgeSupport>() == null)
						{
							Map.CanPlaceOnPart(new MaterialBlock(BiomeExtensions.IsWalkable(crater.GetKind()) ? MaterialBlock.MaterialKind.Wood : MaterialBlock.MaterialKind.Stone, MaterialBlock.WoodType.Dark), crater.WorldPosition, false, false, null);
						}
					}
					else if (ObjectLookup.TryCast<Game.Terrain.Rock, WorldObject>(tile, out Game.Terrain.Rock rock))
					{
						rock.FindChild<ObjectProperty>()?.ApplyState(true);
						rock.FindChild<ObjectProperty>()?.FindChild<MaterialBlock>()?.Destroy(true);
					}
					else if (ObjectLookup.TryCast<Plant, WorldObject>(tile, out Plant plant))
					{
						plant.FindChild<PropertyState>()?.FellTree();
						plant.FindChild<MaterialBlock>()?.Destroy(true);
					}
					tile.FindChild<TrackPiece>()?.Destroy(true);
					tile.FindChild<MaterialBlock>()?.Destroy(true);
					Map.TryConnectTrack(track, Map.GetTileCenter(cell), null, previous, false);
				}
			}
			previous = track;
		}
	}

	protected override void OnActionChanged(int q)
	{
		// Each listed action index adds one biome kind at weight 1. Other indices change nothing.
		if (q == 1)
		{
			biomeTable.Add(Kind.Option3, 1f);
		}
		else if (q == 2)
		{
			biomeTable.Add(Kind.Option2, 1f);
		}
		if (q == 4)
		{
			biomeTable.Add(Kind.Option4, 1f);
		}
		if (q == 5)
		{
			biomeTable.Add(Kind.Option5, 1f);
		}
	}

	protected override void UpdateFrame(UpdateContext q)
	{
		UpdateTeamTrain(q, firstTrain, firstGoal);
		UpdateTeamTrain(q, secondTrain, secondGoal);
		if (HasFinished())
		{
			firstTrain.ReleaseBrakes();
			secondTrain.ReleaseBrakes();
		}
		base.UpdateFrame(q);
	}

	protected void AddBarrierRow(int q, int r)
	{
		// q is the lane's row and r its left x. A rock, a breakable and a barrel go at x r+5 to
		// r+7 in row q+1.
		PlaceEntity(new Gameplay.Rock(), r + 5, 1 + q);
		PlaceEntity(new Breakable(), r + 6, 1 + q);
		PlaceEntity(new Barrel(), r + 7, 1 + q);
	}

	protected Train CreateCar()
	{
		// The new train's id is the number of trains already registered, so the first call gives 0
		// and the second 1. The first wagon must be a Wagons2.Train, or the cast yields null and
		// the next line throws.
		Train num = new Train(Map.Tracks.Count());
		AddChild(num);
		num.AddDefaultWagons();
		num.SetTrainClass(Biome);
		(num.GetWagonList()[0] as Wagons2.Train).IsCounting = true;
		Map.Tracks.Add(num);
		return num;
	}

	private void UpdateTeamTrain(UpdateContext q, Train r, TrackPiece s)
	{
		// Once its goal links to this train, the train auto-reverses, its limit climbs by 1 per
		// game second up to 2 (from 0.065 that takes about 1.9 s), and its track chain is locked.
		// Otherwise every frame resets it to a 0.065 crawl with power class 2.
		if (s.ConnectedRail == r)
		{
			r.autoReverse = true;
			List<TrackPiece> list = Map.GetTrackChain(r, null);
			r.SetSpeedLimit(r.GetSpeedLimit() + 1f * (float)q.Time.ElapsedGameTime.TotalSeconds);
			if (r.GetSpeedLimit() > 2f)
			{
				r.SetSpeedLimit(2f);
			}
			foreach (SceneObject item in list)
			{
				item.Selectable = false;
				((TrackPiece)item).IsFixed = true;
			}
			return;
		}
		r.autoReverse = false;
		float num = 65f / 1000f;
		r.SetPowerClass(2);
		r.SetSpeedLimit(num);
	}

	protected override void OnFrame(UpdateContext q)
	{
		base.OnFrame(q);
		// While a goal is linked to its train, that train's crash warning stays muted.
		if (firstGoal.ConnectedRail != null)
		{
			CaptureScreenshot(true);
			firstTrain.crashWarningMuted = true;
		}
		else
		{
			firstTrain.crashWarningMuted = false;
		}
		if (secondGoal.ConnectedRail != null)
		{
			CaptureScreenshot(true);
			secondTrain.crashWarningMuted = true;
		}
		else
		{
			secondTrain.crashWarningMuted = false;
		}
		// Either train running reversed triggers win statistics. RecordWinStatistics keeps each
		// team's record to one per level.
		if (firstTrain.IsReversed() || secondTrain.IsReversed())
		{
			RecordWinStatistics(q);
			CaptureScreenshot(true);
		}
	}

	private void RecordWinStatistics(UpdateContext q)
	{
		// Once per team and never in replays, the first owned worker found on the reversed train
		// adds one statistic, and the loop then stops.
		if (firstTrain.IsReversed() && !firstWinRecorded && !IsReplayed)
		{
			firstWinRecorded = true;
			for (int i = 0; i < q.Input.GetUnits().Count; i++)
			{
				Worker pK = q.Input.GetUnits()[i];
				if (pK.IsOwner)
				{
					Train mFVar = CreateEntity(pK.WorldPosition, pK);
					if (firstTrain == mFVar)
					{
						GameContext.GetCurrent().GetMenuController().AddStatistic(GameEngine.StatisticsType.QuickVsFirstTeamWon, 1f);
						break;
					}
				}
			}
		}
		if (secondTrain.IsReversed() && !secondWinRecorded && !IsReplayed)
		{
			secondWinRecorded = true;
			for (int j = 0; j < q.Input.GetUnits().Count; j++)
			{
				Worker pK2 = q.Input.GetUnits()[j];
				if (!pK2.IsOwner)
				{
					continue;
				}
				Train mFVar2 = CreateEntity(pK2.WorldPosition, pK2);
				if (secondTrain == mFVar2)
				{
					GameContext.GetCurrent().GetMenuController().AddStatistic(GameEngine.StatisticsType.QuickVsFirstTeamWon, 1f);
					break;
				}
			}
		}
	}

	public override void Prepare(UpdateContext q)
	{
		base.Prepare(q);
		UpdateStatusText();
	}

	public override bool StartGame(EntityManager q, int r, bool s)
	{
		// Called repeatedly until it returns true, and one call can pass several steps. For
		// example, step 1 queues the uniform generator and, if TryAdvance already succeeds, the
		// same call goes on to run step 3.
		if (GameContext.EnableReplays)
		{
			return false;
		}
		// base.StartGame runs only while the step is 0. Once it succeeds, the short-circuit skips
		// it on later calls.
		int num = ((setupStep == 0 && base.StartGame(q, r, s)) ? 1 : 0);
		setupStep += num;
		if (setupStep == 1)
		{
			GameMode.ForObject(this, 0);
			Kind kind = GameMode.PickSeedEntry();
			SetBiome(kind);
			biomeTable.Add(Kind.Option1, 1f);
			UniformGenerator generator = new UniformGenerator(Biome, LevelLength);
			generator.Level = 7;
			generator.Kind = Biome;
			Map.SetActiveLevel(25);
			generator.Size = LevelLength;
			QueueAction(generator);
			setupStep++;
		}
		if (setupStep == 2 && TryAdvance())
		{
			setupStep++;
		}
		if (setupStep == 3)
		{
			BuildStartChunk();
			setupStep++;
		}
		if (setupStep == 4 && TryAdvance())
		{
			setupStep++;
		}
		if (setupStep == 5)
		{
			BuildFinishChunk();
			setupStep++;
		}
		if (setupStep == 6 && TryAdvance())
		{
			setupStep++;
		}
		if (setupStep == 7)
		{
			// Both lanes are anchored on the start chunk's first tile. The second lane repeats the
			// same layout shifted by teamOffset.
			Vector3 startPosition = startChunk.TileAt(0, 0).WorldPosition;
			int num2 = (int)startPosition.X;
			int num3 = (int)startPosition.Y;
			firstTrain = CreateCar();
			secondTrain = CreateCar();
			firstTrain.AppendWagon(new CannonWagon(secondTrain));
			secondTrain.AppendWagon(new CannonWagon(firstTrain));
			secondTrain.SetCurrentCell(teamOffset);
			firstTrainSender.Remove(this);
			secondTrainSender.Remove(this);
			// The first 9 cells of each lane's new track are appended to that lane's train.
			int num4 = 9;
			for (int i = num2; i < startChunk.Width() + num2; i++)
			{
				Map.PlaceNode(new TrackPiece(), i, num3, false);
				Map.PlaceNode(new TrackPiece(), i + teamOffset.X, teamOffset.Y + num3, false);
			}
			Character pP = new Character(Biome);
			Character pP2 = new Character(Biome);
			Map.PlaceNode(pP, 2 + num2, 1 + num3, false);
			Map.PlaceNode(new PitWallWrapper(pP), 1 + num2, 1 + num3, false);
			Map.PlaceNode(pP2, 2 + num2 + teamOffset.X, 1 + teamOffset.Y + num3, false);
			Map.PlaceNode(new PitWallWrapper(pP2), 1 + num2 + teamOffset.X, 1 + teamOffset.Y + num3, false);
			for (int j = num2; j < num4 + num2; j++)
			{
				firstTrain.TryAppendCar(Map.GetNodeAtCell(j, num3) as TrackPiece, true, false);
				secondTrain.TryAppendCar(Map.GetNodeAtCell(j + teamOffset.X, num3 + teamOffset.Y) as TrackPiece, true, false);
			}
			firstTrain.ScheduleRefresh(0f);
			secondTrain.ScheduleRefresh(0f);
			AddBarrierRow(num3, num2);
			AddBarrierRow(teamOffset.Y + num3, num2 + teamOffset.X);
			Vector3 finishPosition = finishChunk.TileAt(0, 0).WorldPosition;
			int num5 = (int)finishPosition.X;
			int num6 = (int)finishPosition.Y;
			// Each goal sits one cell right of the finish chunk's first tile on its lane. A piece
			// built the same way occupies the tile itself, just before the goal.
			firstTrain.SetNextCell(new GridPoint2(num5 + 1, num6));
			secondTrain.SetNextCell(new GridPoint2(num5 + 1 + teamOffset.X, teamOffset.Y + num6));
			firstGoal = new TrackPiece(true, false);
			secondGoal = new TrackPiece(true, false);
			firstGoalSender.Remove(this);
			secondGoalSender.Remove(this);
			Map.PlaceNode(new TrackPiece(true, false), num5, num6, false);
			Map.PlaceNode(firstGoal, num5 + 1, num6, false);
			Map.PlaceNode(new TrackPiece(true, false), num5 + teamOffset.X, teamOffset.Y + num6, false);
			Map.PlaceNode(secondGoal, num5 + 1 + teamOffset.X, teamOffset.Y + num6, false);
			Character pP3 = new Character(Biome);
			Character pP4 = new Character(Biome);
			Map.PlaceNode(pP3, 1 + num5, 1 + num6, false);
			Map.PlaceNode(new PitWallWrapper(pP3), num5, 1 + num6, false);
			Map.PlaceNode(pP4, 1 + num5 + teamOffset.X, 1 + teamOffset.Y + num6, false);
			Map.PlaceNode(new PitWallWrapper(pP4), num5 + teamOffset.X, 1 + teamOffset.Y + num6, false);
			Map.RecomputeOptimalPaths();
			VoronoiGenerator voronoi = new VoronoiGenerator(LevelLength, false, true);
			voronoi.Rng = GameMode.CreateSink();
			SetStatsKey(CellRules.SetBlockedRules);
			SetDifficulty(Contracts.Mode.Option2);
			QueueAction(voronoi);
			pathsBuilt = true;
			setupStep++;
		}
		if (setupStep == 8 && TryAdvance())
		{
			setupStep++;
		}
		if (setupStep == 9)
		{
			return true;
		}
		return false;
	}
}
