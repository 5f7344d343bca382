using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Callbacks;
using Entities;
using Game.Terrain;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Protocols;
using Screens;
using Statistics;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class P5GameplayTests
	{
		/// <summary>
		/// Holds the given keys down as the window's key events do, for some frames of the game.
		/// </summary>
		internal static void HoldKeys(GameApp game, int frames, params Keys[] keys)
		{
			List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			down.AddRange(keys);
			for (int frame = 0; frame < frames; frame++)
			{
				game.RunOneFrame();
			}
			down.RemoveAll(key => keys.Contains(key));
			game.RunOneFrame();
		}

		/// <summary>
		/// Walks the worker with the arrow keys until it stands in the box, near its middle.
		/// </summary>
		private static void WalkInto(GameApp game, Gameplay.Worker worker, Contracts.Hint box)
		{
			List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Microsoft.Xna.Framework.Vector3 target = box.GetPosition() + new Microsoft.Xna.Framework.Vector3(box.GetSize().X / 2f, -box.GetSize().Y / 2f, 0f);
			for (int frame = 0; frame < 6000 && (target - worker.WorldPosition).Length() > 0.4f; frame++)
			{
				down.Clear();
				Microsoft.Xna.Framework.Vector3 way = target - worker.WorldPosition;
				if (System.Math.Abs(way.X) > 0.2f)
				{
					down.Add(way.X > 0f ? Keys.Right : Keys.Left);
				}
				if (System.Math.Abs(way.Y) > 0.2f)
				{
					down.Add(way.Y > 0f ? Keys.Up : Keys.Down);
				}
				game.RunOneFrame();
			}
			down.Clear();
			game.RunOneFrame();
			Assert.True(box.Contains(worker), "the worker did not reach " + target + ", it stands at " + worker.WorldPosition);
		}

		/// <summary>
		/// Presses the key for one frame until the screen T is shown (a press in a frame the
		/// button skips is pressed again).
		/// </summary>
		private static T Press<T>(GameApp game, Keys key) where T : GameModeBase
		{
			T mode = null;
			for (int frame = 0; frame < 120 && mode == null; frame++)
			{
				if (frame % 30 == 0 && key != Keys.None)
				{
					HoldKeys(game, 1, key);
				}
				game.RunOneFrame();
				mode = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>()?.World()?.FindEntity<T>();
			}
			Assert.True(mode != null, "no " + typeof(T).Name + " but " + GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>()?.World()?.FindEntity<GameModeBase>());
			return mode;
		}

		private static Contracts.Hint Button(GameModeBase mode, Strings.Instance text)
		{
			return mode.GetChildren<Gameplay.BackActionButton>().Single(button => button.GetTextBox().GetText() == Strings.GetText(text)).GetTextBox();
		}

		/// <summary>
		/// From the main menu world the keyboard player's worker walks (arrow keys, as the window's
		/// key events hold them) onto Start game, past the tutorial lobby (Escape) to the network
		/// screen, onto Local, and in the lobby onto the start area, where world generation begins.
		/// </summary>
		public static void WorkerWalksToTheLobby(GameApp game)
		{
			AxeFellsATreeToItsWood();
			TheMineCartLevelsCartStandsOnItsTrack();
			ATrackConnectedWithNoTrainFoundIsPlaced();
			RobTheBotsWorkerStartsBesideTheTrain();
			ReadyMarkIsMeasuredWithItsIconAndMark();
			WorkerActorShowsItsNameWhileItMoves();
			ReachabilityUpdateTakesATrainWithoutCars();
			// One update of a thirtieth of a second a frame, so a key held for a frame is pressed once
			// (a slow test frame would otherwise catch up with several updates and press the next
			// screen's button too), and a frame moves the game as far on an idle machine as on a busy one.
			game.MaxElapsedTime = System.TimeSpan.FromSeconds(1 / 30.0);
			game.TargetElapsedTime = game.MaxElapsedTime;
			// Back in the menu world, as after a round, with the tutorial played.
			GameContext.GetCurrent().GetSettings().SetBool("tutorialPlayed", true);
			GameContext.GetCurrent().GetRenderer().ClearScreens();
			GameContext.GetCurrent().GetRenderer().AddScreen(new GameplayScreen(new MainMenuScreen(), true));
			MainMenuScreen menu = Press<MainMenuScreen>(game, Keys.None);
			TrackMap map = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen>().World().FindEntity<TrackMap>();
			Gameplay.Worker worker = map.GetUnits().Single();
			Microsoft.Xna.Framework.Vector3 start = worker.WorldPosition;
			// A short frame moves it little on an idle machine: the key is held until it has gone a step.
			for (int frame = 0; frame < 600 && worker.WorldPosition.X <= start.X + 0.3f; frame += 10)
			{
				HoldKeys(game, 10, Keys.Right);
			}
			Assert.True(worker.WorldPosition.X > start.X + 0.3f, "the worker did not move from " + start);
			WalkInto(game, worker, Button(menu, Strings.Instance.StartGame));
			NetworkScreen network = Press<NetworkScreen>(game, Keys.Space);
			WalkInto(game, worker, Button(network, Strings.Instance.Local));
			LobbyScreen lobby = Press<LobbyScreen>(game, Keys.Space);
			// The lobby's Back button is the lobby's child (BackScreen.OnBack ends its parent lobby).
			Assert.Same(lobby, lobby.FindChild<Gameplay.BackScreen>()?.Parent);
			worker = map.GetUnits().Single();
			WalkInto(game, worker, (Contracts.Hint)typeof(StandArea).GetField("firstHint", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lobby.FindChild<StandArea>()));
			// Four seconds on the start area start the world generation.
			WorldGenerationScreen generation = null;
			for (int frame = 0; frame < 20000 && generation == null; frame++)
			{
				game.RunOneFrame();
				generation = GameContext.GetCurrent().GetRenderer().Find<WorldGenerationScreen>();
			}
			Rendering.MessagePump.Paused = true;
			Assert.NotNull(generation);
		}

		/// <summary>
		/// A session holding a plain 20x10 map whose track locator finds the given train.
		/// </summary>
		internal static TrackMap PlainMap(Effects.Train train, out Scripting.GameSession session)
		{
			session = new Scripting.BatchBuilder().Add(new PhysicsSystem()).Add(new SceneRenderer()).Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new EmptyGameSystem()).ToBatch();
			TrackMap map = new TrackMap();
			session.Add(map);
			map.AddMapPart(new Screens.TileMap(0, new Layout.PlayLevel(new Rendering.ControlBase(20, 10, true, Contracts.Kind.Option1), Contracts.Kind.Option1), null, 10));
			map.TrackLocator = (position, node) => train;
			return map;
		}

		/// <summary>
		/// A worker with the axe in its hands (Worker.UpdateSurfaceAction, its held secondary
		/// action) chops a planted tree until it falls and leaves its wood on its cell: light wood
		/// for a tree of the plain biome. A bucket does nothing to a tree. What the worker puts
		/// down lies on the cell in front, and the empty hands take the axe up again.
		/// </summary>
		private static void AxeFellsATreeToItsWood()
		{
			Effects.Train train = new Effects.Train(0);
			TrackMap map = PlainMap(train, out Scripting.GameSession session);
			Gameplay.PropertyState tree = new Gameplay.PropertyState();
			map.PlaceNode(tree, 5, 5, false);
			Gameplay.Barrel axe = new Gameplay.Barrel();
			map.PlaceNode(axe, 5, 3, false);
			Gameplay.Breakable bucket = new Gameplay.Breakable();
			map.PlaceNode(bucket, 5, 7, false);
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			session.Add(worker);
			Statistics.UpdateContext context = new Statistics.UpdateContext { Input = map };
			double clock = 0;
			void Chop(int times)
			{
				for (int step = 0; step < times; step++)
				{
					clock += 0.6;
					context.Time = new Microsoft.Xna.Framework.GameTime(System.TimeSpan.FromSeconds(clock), System.TimeSpan.FromSeconds(0.6));
					worker.UpdateSurfaceAction(context);
				}
			}
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 7.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 5.5f, 0f);
			Chop(20);
			Assert.False(tree.IsFullyChopped);
			Assert.True(worker.PlaceItem(map, new Microsoft.Xna.Framework.Vector3(6.5f, 7.5f, 0f)));
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 3.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			Assert.Same(axe, worker.GetCarriedItem());
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 5.5f, 0f);
			Chop(20);
			Assert.True(tree.IsFullyChopped);
			Assert.True(worker.PlaceItem(map, new Microsoft.Xna.Framework.Vector3(4.5f, 6.5f, 0f)));
			Assert.Null(worker.GetCarriedItem());
			Assert.Equal(map.GetTileWorldPos(4, 6), axe.WorldPosition);
			// The felled tree leaves its cell with the next update and its wood lies there; the empty
			// hands take it up, and a track piece can then be laid on the cell.
			session.Update(new Microsoft.Xna.Framework.GameTime());
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(4.7f, 5.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			MaterialBlock wood = (MaterialBlock)worker.GetCarriedItem();
			Assert.Equal(MaterialBlock.MaterialKind.Wood, wood.GetKind());
			Assert.Equal(MaterialBlock.WoodType.Light, wood.ShouldUseAltStatus());
			Assert.True(map.CanPlaceOnPart(new TrackPiece(), map.GetTileWorldPos(5, 5), false, true));
			session.Dispose();
		}

		/// <summary>
		/// A default game started with a fresh seed is the default tutorial, whatever round was
		/// generated before it.
		/// </summary>
		[Fact]
		public void DefaultGameWithARandomSeedIsTheTutorial()
		{
			new WorldGenerationScreen(false, new Layout.SaveCode(7u, GameEngine.GameMode.Endless, Contracts.Mode.Option0), new List<Effects.Quad<int, int, int, Controller>>(), null, false);
			WorldGenerationScreen generation = new WorldGenerationScreen(true, true, null);
			Layout.SaveCode code = (Layout.SaveCode)typeof(WorldGenerationScreen).GetField("saveCode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(generation);
			Assert.Equal(GameEngine.GameMode.Tutorial, code.GetGameMode());
		}

		/// <summary>
		/// A 2x2 rectangle is hit by a narrow cone that reaches only its top middle (above both
		/// diagonals) or only its right half, and missed by a cone that points away.
		/// </summary>
		[Fact]
		public void ASectorHitsAnyPartOfARectangle()
		{
			Shape square = new Shape(2f, 2f);
			Assert.True(square.IntersectsSector(new Microsoft.Xna.Framework.Vector2(0f, 3f), new Microsoft.Xna.Framework.Vector2(0f, -1f), 0.1f, 2.5f));
			Assert.True(square.IntersectsSector(new Microsoft.Xna.Framework.Vector2(3f, 0f), new Microsoft.Xna.Framework.Vector2(-1f, 0f), 0.1f, 2.5f));
			Assert.False(square.IntersectsSector(new Microsoft.Xna.Framework.Vector2(3f, 0f), new Microsoft.Xna.Framework.Vector2(1f, 0f), 0.1f, 2.5f));
		}

		/// <summary>
		/// A 4x4 section whose start (0, 0) has a single diagonal neighbour on the grid, an
		/// impassable water cell (as a patch's crater gives): the water search finds it while
		/// looking around its last cell, and the route along row 0 is accepted.
		/// </summary>
		[Fact]
		public void WaterSeenFromTheSearchsLastCellCounts()
		{
			Rendering.Tower tower = new Rendering.Tower(4);
			tower.SetTargetingHandler(Rendering.CellRules.SetDefaults);
			tower.Level = Contracts.Mode.Option0;
			tower.Range = 4;
			Rendering.MapGenerator generator = new Rendering.MapGenerator(1, null, tower, null);
			generator.SetStartY(0);
			generator.SetEndY(0);
			Rendering.CullMode[] rows = { Rendering.CullMode.Forest, Rendering.CullMode.Stone, Rendering.CullMode.Stone, Rendering.CullMode.Sand };
			Rendering.Tile[,] cells = new Rendering.Tile[4, 4];
			for (int x = 0; x < 4; x++)
			{
				for (int y = 0; y < 4; y++)
				{
					cells[x, y] = new Rendering.Tile();
					cells[x, y].SetKind(rows[y]);
				}
			}
			cells[1, 1].SetKind(Rendering.CullMode.Water);
			cells[1, 1].GetFirstConnector().isVertical = false;
			typeof(Rendering.MapGenerator).GetField("cells", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, cells);
			Assert.True(generator.TryConnectPath());
			Assert.Equal(4, generator.PathCells.Count);
		}

		/// <summary>
		/// The mine-cart level (always laid out vertically) puts its cart on the first cell of its
		/// track, where the first cart link lies.
		/// </summary>
		private static void TheMineCartLevelsCartStandsOnItsTrack()
		{
			Rendering.ControlBase level = new Rendering.LevelBuilder().Generate();
			Game.Terrain.MineCart cart = level.ContentList().OfType<Game.Terrain.MineCart>().Single();
			Assert.IsType<Game.Terrain.CartLink>(level.ContentAt((int)cart.Position2.X, (int)cart.Position2.Y));
		}

		/// <summary>
		/// Rob the Bot's worker starts on the free tile nearest the train's head.
		/// </summary>
		private static void RobTheBotsWorkerStartsBesideTheTrain()
		{
			Effects.Train train = new Effects.Train(0);
			TrackMap map = PlainMap(train, out Scripting.GameSession session);
			map.PlaceNode(new Gameplay.PropertyState(), 0, 0, false);
			RobTheBot powerUp = new RobTheBot(train);
			powerUp.Update(new Statistics.UpdateContext { Input = map, Time = new Microsoft.Xna.Framework.GameTime() });
			Gameplay.Worker worker = (Gameplay.Worker)typeof(RobTheBot).GetField("human", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(powerUp);
			Assert.Equal(map.GetTileWorldPos(0, 1), worker.Position2);
			session.Dispose();
		}

		/// <summary>
		/// A track connected with no previous piece where the locator finds no train is placed on
		/// its cell, linked to nothing.
		/// </summary>
		private static void ATrackConnectedWithNoTrainFoundIsPlaced()
		{
			TrackMap map = PlainMap(null, out Scripting.GameSession session);
			TrackPiece track = new TrackPiece();
			Assert.True(map.TryConnectTrack(track, map.GetTileWorldPos(8, 5), new Gameplay.Worker(0, 0, null, -1)));
			Assert.Same(track, map.GetTrackAt(new Discord.GridPoint2(8, 5)));
			session.Dispose();
		}

		/// <summary>
		/// A train without cars on the map leaves the reachability update to the other trains.
		/// </summary>
		private static void ReachabilityUpdateTakesATrainWithoutCars()
		{
			Effects.Train train = new Effects.Train(0);
			TrackMap map = PlainMap(train, out Scripting.GameSession session);
			map.Tracks.Add(train);
			map.UpdateReachability(new Discord.GridPoint2(5, 5));
			session.Dispose();
		}

		/// <summary>
		/// A player's ready mark in the ready check's row is as wide as the icon and mark it draws.
		/// </summary>
		private static void ReadyMarkIsMeasuredWithItsIconAndMark()
		{
			System.Type type = typeof(ReadyCheckScreen).GetNestedType("ReadyStatusLabel", BindingFlags.NonPublic);
			LayoutElement mark = (LayoutElement)System.Activator.CreateInstance(type, new Gameplay.Worker(0, 0, null, -1), null);
			Assert.True(mark.Measure(new LayoutElement.LayoutContext(Microsoft.Xna.Framework.Vector2.One)).X > 0f);
		}

		/// <summary>
		/// A character figure whose name has faded out shows its name again while its action timer
		/// runs.
		/// </summary>
		private static void WorkerActorShowsItsNameWhileItMoves()
		{
			Gameplay.WorkerActor actor = new Gameplay.WorkerActor(AssetLibrary.GetGroupedIds().First().First());
			Interop2.FadeTransition name = (Interop2.FadeTransition)typeof(Gameplay.WorkerActor).GetField("nameLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(actor);
			name.Hide();
			((Countdown)typeof(Components.SceneObject).GetField("movement", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(actor)).Start();
			actor.Add(new Interop2.FrameContext { Time = new Microsoft.Xna.Framework.GameTime() });
			Assert.True(name.IsNotHidden());
		}

		[Fact]
		public void ReplayBytesReachTheCompressorInOrderChunkByChunk()
		{
			// As the replay recorder writes: through the buffered stream into a deflate stream.
			MemoryStream target = new MemoryStream();
			BufferedStream2 buffered = new BufferedStream2(new DeflateStream(target, CompressionLevel.Optimal, true), 4096, 1024);
			BinaryWriter writer = new BinaryWriter(buffered);
			for (int i = 0; i < 1500; i++)
			{
				writer.Write(i);
			}
			writer.Flush();
			long before = target.Length;
			buffered.Tick();
			buffered.Tick();
			// More than the 4096-byte buffer holds goes through before it overflows.
			for (int i = 1500; i < 3000; i++)
			{
				writer.Write(i);
			}
			buffered.Dispose();
			Assert.True(target.Length > before);

			target.Position = 0;
			BinaryReader reader = new BinaryReader(new DeflateStream(target, CompressionMode.Decompress));
			for (int i = 0; i < 3000; i++)
			{
				Assert.Equal(i, reader.ReadInt32());
			}
		}
	}
}
