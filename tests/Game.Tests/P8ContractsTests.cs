using System.Collections.Generic;
using App.Contracts;
using Discord;
using Callbacks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class P8ContractsTests
	{
		[Fact]
		public void PadButtonCapturedForAnActionAndItsUnbindingAreLoadedByTheNextPad()
		{
			GameHost.UseTempStorage();
			ButtonMapper pad = ButtonMapper.Create(GamePadController.Delta.Wireless);
			pad.Rebind(ControllerState.Button.Dash, false, null);
			GamePadState idle = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
			GamePadState pressY = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.Y), new GamePadDPad());
			// The press that began the rebind is let go over the quiet frames; then Y is taken.
			for (int frame = 0; frame < 6; frame++)
			{
				pad.Poll(idle, out _, out _, out _);
			}
			pad.Poll(pressY, out _, out _, out _);
			ButtonMapper next = ButtonMapper.Create(GamePadController.Delta.Wireless);
			next.Poll(pressY, out ControllerState.Button held, out _, out _);
			Assert.True((held & ControllerState.Button.Dash) != 0);

			next.Rebind(ControllerState.Button.Dash, true, null);
			ButtonMapper unbound = ButtonMapper.Create(GamePadController.Delta.Wireless);
			unbound.Poll(pressY, out held, out _, out _);
			Assert.True((held & ControllerState.Button.Dash) == 0);
		}

		[Fact]
		public void ButtonQueryWithoutAListNorAnActiveControllerGivesTheAvailableOnes()
		{
			GameHost.UseTempStorage();
			GameHost.UseSdl();
			// The pads' glyphs come from the game's own screen manager, not an unloaded window's.
			Protocols.GameContext previous = Protocols.GameContext.GetCurrent();
			Protocols.GameContext.CreateGame(false);
			try
			{
				ControllerManager manager = new ControllerManager();
				// The keyboard's glyphs need the window's fonts; with it disabled the pads are left.
				manager.LastController().SetEnabled(false);
				Assert.Contains(manager.FirstCell().GetButtonBinding(ControllerState.Button.Help), manager.QueryButton(ControllerState.Button.Help, true));
			}
			finally
			{
				// An earlier test's context is made current again; with none this one stays.
				if (previous != null)
				{
					Protocols.GameContext.SetCurrent(previous);
				}
			}
		}

		/// <summary>
		/// A refresh on a menu that takes players releases workers on lost pads and passes over a
		/// worker with no controller (a bot or another player's) without failing.
		/// </summary>
		[Fact]
		public void RefreshOnAMenuPassesOverAWorkerWithoutController()
		{
			GameHost.UseTempStorage();
			GameHost.UseSdl();
			Protocols.GameContext previous = Protocols.GameContext.GetCurrent();
			Protocols.GameContext.CreateGame(false);
			Scripting.GameSession session = new Scripting.BatchBuilder().Add(new Entities.EmptyGameSystem()).ToBatch();
			try
			{
				session.Add(new Screens.LanguageScreen());
				session.Add(new Gameplay.Worker(0, 0, null, -1));
				ControllerManager manager = new ControllerManager();
				manager.Update(new GameTime(System.TimeSpan.FromSeconds(1), System.TimeSpan.FromSeconds(0.1)));
				Assert.False(manager.needsRefresh);
			}
			finally
			{
				session.Dispose();
				if (previous != null)
				{
					Protocols.GameContext.SetCurrent(previous);
				}
			}
		}

		[Fact]
		public void HalvesOfTwoSplitPadsAreDifferentControllers()
		{
			GameHost.UseTempStorage();
			Controller firstRight = new GamePadController.SideController(GamePadController.SideController.Side.Right, new GamePadController(0, 0));
			Controller secondLeft = new GamePadController.SideController(GamePadController.SideController.Side.Left, new GamePadController(1, 1));
			Assert.NotEqual(firstRight, secondLeft);
		}

		[Fact]
		public void GridPointsConvertBothWaysAndActAsSetKeys()
		{
			GridPoint2 cell = new GridPoint(3, -4).ToCoordinate();
			Assert.Equal(new GridPoint2(3, -4), cell);
			Assert.Equal(cell, new GridPoint2(new ShortPoint(cell)));
			HashSet<GridPoint2> cells = new HashSet<GridPoint2> { cell, new GridPoint2(3, -4), new GridPoint2(-4, 3) };
			Assert.Equal(2, cells.Count);
			Assert.Equal(5f, new GridPoint2(0, 0).DistanceTo(new GridPoint2(3, 4)));
			Assert.NotEqual(GridPoint2.InvalidTile, new GridPoint2(0, 0));
		}

		[Fact]
		public void AreaQueryIsCentredAndGrowsToCoverOthers()
		{
			AreaQuery area = new AreaQuery(new Vector2(1f, 1f), 2f, 4f);
			Assert.Equal(new Vector2(0f, -1f), area.Min);
			Assert.Equal(new Vector2(2f, 3f), area.Max);
			AreaQuery other = new AreaQuery(new Vector2(5f, 0f), new Vector2(6f, 1f));
			area.Include(ref other);
			area.Expand(1f, 0f);
			Assert.Equal(new Vector2(-1f, -1f), area.Min);
			Assert.Equal(new Vector2(7f, 3f), area.Max);
		}

		[Fact]
		public void SpatialIndexFindsOverlapsStopsOnFalseAndForgetsRemovedItems()
		{
			SpatialIndex<string> index = new SpatialIndex<string>();
			AreaQuery a = new AreaQuery(new Vector2(0f, 0f), new Vector2(1f, 1f));
			AreaQuery b = new AreaQuery(new Vector2(0.5f, 0.5f), new Vector2(2f, 2f));
			AreaQuery far = new AreaQuery(new Vector2(10f, 10f), new Vector2(11f, 11f));
			int ha = index.Insert(ref a, "a");
			index.Insert(ref b, "b");
			int hf = index.Insert(ref far, "far");
			AreaQuery probe = new AreaQuery(new Vector2(0.75f, 0.75f), 0.1f, 0.1f);
			List<string> found = new List<string>();
			index.Filter(item => { found.Add(item); return true; }, ref probe);
			Assert.Equal(new[] { "a", "b" }, found);
			found.Clear();
			index.Filter(item => { found.Add(item); return false; }, ref probe);
			Assert.Single(found);

			index.Remove(ha);
			AreaQuery moved = new AreaQuery(new Vector2(0.7f, 0.7f), new Vector2(0.8f, 0.8f));
			index.Update(hf, ref moved, Vector2.Zero);
			AreaQuery c = new AreaQuery(new Vector2(20f, 20f), new Vector2(21f, 21f));
			Assert.Equal(ha, index.Insert(ref c, "c"));
			found.Clear();
			index.Filter(item => { found.Add(item); return true; }, ref probe);
			Assert.Equal(new[] { "b", "far" }, found);
		}

		[Fact]
		public void SpatialIndexRayReachesOnlyCrossedAreasUpToTheLimit()
		{
			SpatialIndex<string> index = new SpatialIndex<string>();
			AreaQuery near = new AreaQuery(new Vector2(2f, -1f), new Vector2(3f, 1f));
			AreaQuery beside = new AreaQuery(new Vector2(2f, 5f), new Vector2(3f, 6f));
			AreaQuery far = new AreaQuery(new Vector2(8f, -1f), new Vector2(9f, 1f));
			index.Insert(ref near, "near");
			index.Insert(ref beside, "beside");
			index.Insert(ref far, "far");
			GlyphLayout ray = new GlyphLayout { origin = Vector2.Zero, extent = new Vector2(10f, 0f), advance = 1f };
			List<string> hit = new List<string>();
			index.Score((r, item) => { hit.Add(item); return 0.5f; }, ref ray);
			Assert.Equal(new[] { "near" }, hit);
			hit.Clear();
			index.Score((r, item) => { hit.Add(item); return 0f; }, ref ray);
			Assert.Single(hit);
		}

		[Fact]
		public void QuickTimeBelowEveryOtherTakesTheTopRank()
		{
			Contracts.HighScoreTable table = new Contracts.HighScoreTable(new Layout.SaveCode(42u, GameEngine.GameMode.Quick, Contracts.Mode.Option0));
			table.AddScore("a", 300);
			table.AddScore("b", 200);
			table.AddScore("c", 100);
			Assert.Equal(0, table.LastRank);
			Assert.Equal(new[] { 100, 200, 300 }, new[] { table.GetEntries()[0].Score, table.GetEntries()[1].Score, table.GetEntries()[2].Score });
		}

		[Fact]
		public void FullStateReadKeepsTrackedEntitiesItNamesAndRemovesTheRest()
		{
			if (Protocols.GameContext.GetCurrent() == null)
			{
				Protocols.GameContext.CreateGame(false).MakeCurrent();
			}
			Scripting.EntityCreator creator = new Scripting.EntityCreator();
			Wagons2.Duck kept = new Wagons2.Duck();
			kept.Initialize();
			Wagons2.Duck stale = new Wagons2.Duck();
			stale.Initialize();
			TimelineManager joiner = new TimelineManager(creator, true);
			joiner.RegisterEntity(kept, 1.0);
			joiner.RegisterEntity(stale, 1.0);
			// The host's full state names only the kept duck.
			TimelineManager host = new TimelineManager(creator, true);
			host.RegisterEntity(kept, 1.0);
			System.IO.MemoryStream world = new System.IO.MemoryStream();
			host.WriteAll(null, new System.IO.BinaryWriter(world), 2.0);
			joiner.ReadAllEntities(new System.IO.BinaryReader(new System.IO.MemoryStream(world.ToArray())));
			Assert.True(stale.Removed);
			Assert.False(kept.Removed);
		}
	}
}
