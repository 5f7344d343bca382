using System;
using System.Linq;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Rendering;
using Scripting;
using Statistics;
using Wagons2;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The train and its wagons on a few cells of track laid by hand, in a world session built as
	/// GameplayScreen.BuildWorld builds one. The wagons load their models, so these checks run in
	/// StartTests' window.
	/// </summary>
	internal static class P6WagonsTests
	{
		internal static void TrainAndWagonsRunOnLaidTrack(GameApp game)
		{
			TrainTakesTheLaidTrackAndCrashesAtItsEnd();
			CraftingWagonTurnsWoodAndIronFromTheBoxIntoTrackTheTrainRunsOn();
			WaterFromAFilledBucketCoolsTheTankAndTheLocomotiveAndPutsAFireOut();
			ACoupledWagonRidesBehindTheLastAndTheLastOfAKindStays();
			AFirstRoundsWagonsStartAtTheLevelsUnlockedInTheMenu();
			ATankAtLevelZeroShowsAGainOfZero();
			AWaitingRailIsOfferedForAnIngredientInADryRunAsInTheExchange();
			AStageSetUpWithNoSessionOpenTakesTheFactorOfAMapWithoutParts();
			ACannonTurnsLoadedStoneIntoOneShot();
			ACratesParticleBurstReachesAPeer();
			ACraftStationCountsItsCraftDownOnceATick();
		}

		/// <summary>
		/// Straight pieces from column 2 on row 5, the train on the first ones, as
		/// TutorialLevel.PlaceTrain lays a start; its default wagons come after.
		/// </summary>
		internal static GameSession LayTrack(int pieces, int taken, out TrackMap map, out Effects.Train train)
		{
			// The world's systems but the network's; the track connections are the game's own (internal) resolver.
			ISession connections = (ISession)Activator.CreateInstance(typeof(TrackMap).Assembly.GetType("Entities.ConnectionResolver"));
			GameSession session = new BatchBuilder().Add(new PhysicsSystem()).Add(connections).Add(new SceneRenderer()).Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new EmptyGameSystem()).ToBatch();
			map = new TrackMap();
			session.Add(map);
			map.AddMapPart(new Screens.TileMap(0, new PlayLevel(new ControlBase(20, 10, true, Kind.Option1), Kind.Option1), null, 10));
			Effects.Train laid = new Effects.Train(0);
			train = laid;
			session.Add(train);
			map.Tracks.Add(train);
			// The level's CreateEntity: every point belongs to this train.
			map.TrackLocator = (position, node) => laid;
			for (int x = 2; x < 2 + pieces; x++)
			{
				map.PlaceNode(new TrackPiece(), x, 5, false);
				if (x < 2 + taken)
				{
					train.TryAppendCar(map.GetTrackAt(new GridPoint2(x, 5)), true, false);
				}
			}
			train.ResetWagons();
			train.ScheduleRefresh(0f);
			// One frame sets the wagons on the track.
			Run(session, 0.1f);
			return session;
		}

		private static double clock;

		/// <summary>
		/// The session's update passes, ten frames a second.
		/// </summary>
		private static void Run(GameSession session, float seconds)
		{
			for (int frame = 0; frame < seconds * 10f; frame++)
			{
				clock += 0.1;
				session.Update(new GameTime(TimeSpan.FromSeconds(clock), TimeSpan.FromSeconds(0.1)));
			}
		}

		/// <summary>
		/// A worker picks the block up where it lies two rows below the track and gives it to the
		/// box wagon with its main action (Worker.InteractAt at its carry point).
		/// </summary>
		private static MaterialBlock Deliver(TrackMap map, Worker worker, BoxWagon box, MaterialBlock.MaterialKind kind)
		{
			MaterialBlock block = new MaterialBlock(kind);
			map.PlaceNode(block, 4, 3, false);
			worker.Position2 = new Vector3(3.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			worker.Position2 = box.WorldPosition - new Vector3(0.8f, 0f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.Same(box, block.Parent);
			return block;
		}

		private static void CraftingWagonTurnsWoodAndIronFromTheBoxIntoTrackTheTrainRunsOn()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			WagonBase crafting = train.GetWagons().Single(w => w.GetKind() == Protocols.ItemKind.Crafting);
			BoxWagon box = train.FindWagon<BoxWagon>();
			Worker worker = new Worker(0, 0, null, -1);
			session.Add(worker);
			// Coupling gives the crafting wagon no track pieces; it makes them.
			Assert.Empty(crafting.GetChildren<TrackPiece>());
			MaterialBlock wood = Deliver(map, worker, box, MaterialBlock.MaterialKind.Wood);
			Run(session, 4f);
			Assert.Empty(crafting.GetChildren<TrackPiece>());
			MaterialBlock iron = Deliver(map, worker, box, MaterialBlock.MaterialKind.Stone);
			Run(session, 1f);
			// With both in the box the wagon takes one of each and starts the piece.
			Assert.Equal(0, box.CountPrimary() + box.CountSecondary());
			Assert.Equal(2, crafting.GetChildren<MaterialBlock>().Count());
			Run(session, 3f);
			// 3.2 s on, the wood and the iron are used up for one piece.
			TrackPiece rail = Assert.Single(crafting.GetChildren<TrackPiece>());
			Assert.True(wood.Removed && iron.Removed);
			// The worker takes it and lays it after the last piece, and the train takes it on.
			worker.Position2 = crafting.WorldPosition - new Vector3(0.8f, 0f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.Same(rail, worker.GetCarriedItem());
			worker.Position2 = new Vector3(9.7f, 5.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.Same(rail, map.GetTrackAt(new GridPoint2(10, 5)));
			train.SetSpeedLimit(1f);
			train.StartRunning();
			Run(session, 15f);
			Assert.Same(rail, train.GetHeadCar());
			session.Dispose();
		}

		private static void WaterFromAFilledBucketCoolsTheTankAndTheLocomotiveAndPutsAFireOut()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			WagonBase tank = train.GetWagons().Single(w => w.GetKind() == Protocols.ItemKind.Tank);
			train.GetTender().SetHeat(40f);
			tank.SetHeat(40f);
			Worker worker = new Worker(0, 0, null, -1);
			session.Add(worker);
			Breakable bucket = new Breakable();
			map.PlaceNode(bucket, 4, 3, false);
			worker.Position2 = new Vector3(3.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			// The worker works the tank with the bucket in its hands (Worker.UpdateSurfaceAction,
			// as CarryItemTask does) for over a second: an empty bucket does nothing.
			worker.Position2 = tank.WorldPosition - new Vector3(0.8f, 0f, 0f);
			UpdateContext context = new UpdateContext { Input = map };
			for (int step = 1; step <= 3; step++)
			{
				context.Time = new GameTime(TimeSpan.FromSeconds(step * 0.6), TimeSpan.FromSeconds(0.6));
				worker.UpdateSurfaceAction(context);
			}
			Assert.Equal(40f, tank.GetHeat());
			// Facing water (a flat crater) the bucket fills.
			map.GetPartAtColumn(4).SetTile(4, 7, new CraterTile(Kind.Option1, new GridPoint2(4, 7)));
			worker.Position2 = new Vector3(3.7f, 7.5f, 0f);
			for (int step = 4; step <= 6; step++)
			{
				context.Time = new GameTime(TimeSpan.FromSeconds(step * 0.6), TimeSpan.FromSeconds(0.6));
				worker.UpdateSurfaceAction(context);
			}
			Assert.True(bucket.IsFilled());
			// A burning locomotive and tank go out with the water the tank takes.
			train.GetTender().SetBlocked(true);
			tank.SetBlocked(true);
			worker.Position2 = tank.WorldPosition - new Vector3(0.8f, 0f, 0f);
			for (int step = 4; step <= 6; step++)
			{
				context.Time = new GameTime(TimeSpan.FromSeconds(step * 0.6), TimeSpan.FromSeconds(0.6));
				worker.UpdateSurfaceAction(context);
			}
			Assert.Equal(0f, tank.GetHeat());
			Assert.Equal(0f, train.GetTender().GetHeat());
			Assert.False(bucket.IsFilled());
			Run(session, 0.1f);
			Assert.False(tank.IsBlocked());
			Assert.False(train.GetTender().IsBlocked());
			// Water puts a burning wagon out.
			BoxWagon box = train.FindWagon<BoxWagon>();
			box.SetBlocked(true);
			bucket.ApplyState(true);
			worker.Position2 = box.WorldPosition - new Vector3(0.8f, 0f, 0f);
			for (int step = 7; step <= 9; step++)
			{
				context.Time = new GameTime(TimeSpan.FromSeconds(step * 0.6), TimeSpan.FromSeconds(0.6));
				worker.UpdateSurfaceAction(context);
			}
			Assert.False(box.IsBlocked());
			Assert.False(bucket.IsFilled());
			// Off a train the tank has no locomotive to cool and keeps the water.
			WagonBase loose = WagonBase.Create(Protocols.ItemKind.Tank);
			session.Add(loose);
			loose.SetHeat(40f);
			bucket.ApplyState(true);
			for (int step = 10; step <= 12; step++)
			{
				context.Time = new GameTime(TimeSpan.FromSeconds(step * 0.6), TimeSpan.FromSeconds(0.6));
				loose.ProcessAction(context, worker, bucket);
			}
			Assert.Equal(40f, loose.GetHeat());
			Assert.True(bucket.IsFilled());
			session.Dispose();
		}

		private static void ACoupledWagonRidesBehindTheLastAndTheLastOfAKindStays()
		{
			GameSession session = LayTrack(12, 12, out TrackMap map, out Effects.Train train);
			WagonBase last = train.GetWagons().Last();
			BoxWagon first = train.FindWagon<BoxWagon>();
			Assert.False(train.CanRemoveWagon(first, true));
			// A worker puts a box wagon from the station on the last wagon: it couples behind it.
			Worker worker = new Worker(0, 0, null, -1);
			session.Add(worker);
			Wagons.Wagon offer = new Wagons.Wagon(null, 0, Protocols.ItemKind.Box, 0);
			map.PlaceNode(offer, 4, 3, false);
			worker.Position2 = new Vector3(3.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			worker.Position2 = last.WorldPosition - new Vector3(0.8f, 0f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Run(session, 0.5f);
			BoxWagon coupled = Assert.IsType<BoxWagon>(train.GetWagons().Last());
			Assert.Same(last, train.GetWagons()[train.GetWagons().Count - 2]);
			Assert.Null(offer.Parent);
			Assert.Same(train, coupled.GetTrain());
			Assert.Equal(last.WorldPosition.Y, coupled.WorldPosition.Y);
			Assert.Equal(last.WorldPosition.X - (last.GetLength() + coupled.GetLength()) / 2f, coupled.WorldPosition.X, 3);
			// Two box wagons: one may go, then the other is the last again.
			Assert.True(train.CanRemoveWagon(first, true));
			train.RemoveWagon(first);
			Assert.False(train.CanRemoveWagon(coupled, true));
			Assert.False(train.CanRemoveWagon(train.GetTender(), false));
			// A wagon with no levels (its model has no level number) keeps its model when coupled.
			WagonBase cannon = WagonBase.Create(Protocols.ItemKind.Cannon);
			train.AppendWagon(cannon);
			Assert.NotNull(cannon.RenderState);
			session.Dispose();
		}

		private static void TrainTakesTheLaidTrackAndCrashesAtItsEnd()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			train.SetSpeedLimit(1f);
			train.StartRunning();
			Run(session, 3f);
			// Running, the train has taken the free pieces ahead as it reached them: claimed and fixed.
			TrackPiece fifth = map.GetTrackAt(new GridPoint2(6, 5));
			Assert.Same(train, fifth.ConnectedRail);
			Assert.True(fifth.IsDisabled);
			Assert.False(train.AllWagonsReady());
			// The wagons ride on the train's track, the locomotive first.
			Assert.Same(train, map.GetTrackAt(TrackMap.ToTile(train.GetTender().WorldPosition)).ConnectedRail);
			Assert.True(train.GetWagons().Zip(train.GetWagons().Skip(1), (front, back) => front.WorldPosition.X > back.WorldPosition.X && front.WorldPosition.Y == back.WorldPosition.Y).All(inOrder => inOrder));
			Run(session, 20f);
			Assert.Same(map.GetTrackAt(new GridPoint2(9, 5)), train.GetHeadCar());
			Assert.True(train.IsReversed());
			Assert.True(train.AllWagonsReady());
			session.Dispose();
		}

		/// <summary>
		/// With no saved consist (a train that only had its tender), RestoreWagons builds the tank,
		/// box and crafting wagons at the levels ProgressSaveData holds under their kinds.
		/// </summary>
		private static void AFirstRoundsWagonsStartAtTheLevelsUnlockedInTheMenu()
		{
			Profiles.ProgressSaveData progress = Protocols.GameContext.GetCurrent().GetMenuController();
			Protocols.ItemKind[] kinds = { Protocols.ItemKind.Tank, Protocols.ItemKind.Box, Protocols.ItemKind.Crafting };
			int[] kept = kinds.Select(kind => progress.intStatistics[(int)kind]).ToArray();
			foreach (Protocols.ItemKind kind in kinds)
			{
				progress.intStatistics[(int)kind] = 1;
			}
			new Effects.Train(0).AppendWagon(new Wagons.OverheatingWagon());
			Effects.Train train = new Effects.Train(1);
			train.RestoreWagons();
			for (int i = 0; i < kinds.Length; i++)
			{
				progress.intStatistics[(int)kinds[i]] = kept[i];
			}
			Assert.Equal(kinds, train.GetWagons().Skip(1).Select(wagon => wagon.GetKind()));
			Assert.All(train.GetWagons().Skip(1), wagon => Assert.Equal(1, wagon.GetLevel()));
		}

		/// <summary>
		/// At level 0 the tank's speed is 30, the base its gain is measured from: the description
		/// shows a gain of 0.
		/// </summary>
		private static void ATankAtLevelZeroShowsAGainOfZero()
		{
			WagonBase tank = WagonBase.Create(Protocols.ItemKind.Tank);
			tank.SetLevel(0);
			Assert.Equal("0", tank.FormatDescription("{0}"));
		}

		/// <summary>
		/// Wood and stone in a rail craft wagon become a rail; once it is crafted, a worker with
		/// wood may swap it for the rail, and the dry run (CanPlaceNode's check) says so as well.
		/// </summary>
		private static void AWaitingRailIsOfferedForAnIngredientInADryRunAsInTheExchange()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			RailCraftWagon craft = new RailCraftWagon();
			train.AppendWagon(craft);
			Assert.True(craft.TryLink(new MaterialBlock(MaterialBlock.MaterialKind.Wood), false));
			Assert.True(craft.TryLink(new MaterialBlock(MaterialBlock.MaterialKind.Stone), false));
			Run(session, 3.5f);
			Components.SceneObject rail = Assert.IsType<TrackPiece>(craft.GetOutput());
			MaterialBlock wood = new MaterialBlock(MaterialBlock.MaterialKind.Wood);
			Assert.Same(rail, craft.ResolveLink(wood, true));
			Assert.Same(rail, craft.ResolveLink(wood, false));
			Assert.Same(wood, craft.GetCraftSlot());
			session.Dispose();
		}

		/// <summary>
		/// A stage of mode Option3 set up while no session is open (the context's list is empty)
		/// takes the factor of 3 of a map without parts: 3/20 of 20 * 20 gives 60.
		/// </summary>
		private static void AStageSetUpWithNoSessionOpenTakesTheFactorOfAMapWithoutParts()
		{
			System.Collections.Generic.List<GameSession> sessions = Protocols.GameContext.GetCurrent().GetEntities();
			GameSession[] open = sessions.ToArray();
			sessions.Clear();
			Tower tower = new Tower(20) { Level = Mode.Option3 };
			tower.SetTargetingHandler(CellRules.SetDefaults);
			try
			{
				tower.ApplyUpgrade();
			}
			finally
			{
				sessions.AddRange(open);
			}
			Assert.Equal(60, tower.ComputeBonus());
		}

		/// <summary>
		/// Stone put into a cannon wagon becomes one dynamite shot at a worker on the train it aims
		/// at: the stone is used up and no second shot follows it.
		/// </summary>
		private static void ACannonTurnsLoadedStoneIntoOneShot()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			Wagons.CannonWagon cannon = new Wagons.CannonWagon(train);
			train.AppendWagon(cannon);
			Worker worker = new Worker(0, 0, null, -1);
			session.Add(worker);
			worker.Position2 = new Vector3(3.5f, 7.5f, 0f);
			MaterialBlock stone = new MaterialBlock(MaterialBlock.MaterialKind.Stone);
			stone.Parent = cannon;
			Run(session, 0.3f);
			Assert.True(stone.Removed);
			Assert.Single(cannon.GetChildren<Components.CannonShot>());
			session.Dispose();
		}

		/// <summary>
		/// The burst a timed-out crate leaves (Crate: a ModelSpawner with its item's id) reaches a
		/// peer's copy, which spawns the same particles from the item's model.
		/// </summary>
		private static void ACratesParticleBurstReachesAPeer()
		{
			Components.ModelSpawner host = new Components.ModelSpawner(Vector3.Zero, Vector3.UnitZ, "PhysicalBall");
			host.Initialize();
			SyncRecord hostRecord = SyncFactory.Create(host, false);
			System.IO.MemoryStream update = new System.IO.MemoryStream();
			hostRecord.Write(new System.IO.BinaryWriter(update), 1.0, false);
			hostRecord.Flush();

			// The peer's copy, as its entity factory makes it.
			Context copy = new EntityCreator().Create(typeof(Components.ModelSpawner));
			copy.Initialize();
			SyncRecord copyRecord = SyncFactory.Create(copy, false);
			copyRecord.Read(new System.IO.BinaryReader(new System.IO.MemoryStream(update.ToArray())), 1.0, false);
			copyRecord.Tick(1.0);
			copyRecord.Flush();
			GameSession session = LayTrack(2, 1, out TrackMap map, out Effects.Train train);
			session.Add(copy);
			Run(session, 0.1f);
			Assert.NotNull(session.FindEntity<Screens.Emitter>());
			session.Dispose();
		}

		/// <summary>
		/// A craft station with wood and stone on its seats starts its 3 second craft; a tick of one
		/// second leaves two of them.
		/// </summary>
		private static void ACraftStationCountsItsCraftDownOnceATick()
		{
			GameSession session = LayTrack(8, 3, out TrackMap map, out Effects.Train train);
			CraftStation station = new CraftStation();
			session.Add(station);
			Assert.True(station.TryLink(new MaterialBlock(MaterialBlock.MaterialKind.Wood), false));
			Assert.True(station.TryLink(new MaterialBlock(MaterialBlock.MaterialKind.Stone), false));
			UpdateContext context = new UpdateContext { Input = map, Time = new GameTime() };
			station.Tick(context);
			context.Time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
			station.Tick(context);
			Protocols.Countdown timer = (Protocols.Countdown)typeof(CarriedObject).GetField("Timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(station);
			Assert.True(timer.IsRunning);
			Assert.Equal(2f, timer.Remaining, 3);
			session.Dispose();
		}
	}
}
