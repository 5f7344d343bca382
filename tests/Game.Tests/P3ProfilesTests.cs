using System.IO;
using Profiles;
using Xunit;

namespace Game.Tests
{
	public class P3ProfilesTests
	{
		[Fact]
		public void RandomStateWrittenAndReadBackContinuesTheSameSequence()
		{
			var source = new Loader(42, 7);
			source.NextUInt32();
			var stream = new MemoryStream();
			source.Write(new BinaryWriter(stream));
			stream.Position = 0;
			var copy = new Loader(1, 1);
			copy.Read(new BinaryReader(stream));
			for (int i = 0; i < 5; i++)
				Assert.Equal(source.NextUInt32(), copy.NextUInt32());
		}

		[Fact]
		public void AdvancingJumpsAheadAsManyStepsAsDrawing()
		{
			var stepped = new Loader(1234, 3);
			var jumped = new Loader(1234, 3);
			for (int i = 0; i < 37; i++)
				stepped.NextUInt32();
			jumped.Advance(37);
			Assert.Equal(stepped.NextUInt32(), jumped.NextUInt32());
		}

		/// <summary>
		/// A rectangle read into a fresh shape has the size and reach of the one written.
		/// </summary>
		[Fact]
		public void RectangleReadIntoAFreshShapeKeepsItsSizeAndReach()
		{
			var stream = new MemoryStream();
			new Shape(2f, 1f).Write(new BinaryWriter(stream));
			stream.Position = 0;
			var copy = new Shape();
			copy.Read(new BinaryReader(stream));
			Assert.Equal(2f, copy.GetWidth(), 3);
			Assert.Equal(1f, copy.GetHeight(), 3);
			Assert.Equal(1.118f, copy.GetMaxExtent(Microsoft.Xna.Framework.Vector3.Zero), 3);
		}

		[Fact]
		public void RangeDrawsStayInsideAndAnEmptyRangeGivesItsMinimum()
		{
			var random = new Loader(9, 9);
			for (int i = 0; i < 200; i++)
			{
				int value = random.NextIntInRange(-3, 4);
				Assert.InRange(value, -3, 3);
			}
			Assert.Equal(5, random.NextIntInRange(5, 5));
			Assert.Equal(5, random.NextIntInRange(5, 2));
		}

		/// <summary>
		/// Reopening the accessibility screen after a change puts a fresh accessibility screen in
		/// its place, not another menu.
		/// </summary>
		[Fact]
		public void AccessibilityScreenReopensAsAnAccessibilityScreen()
		{
			GameHost.UseTempStorage();
			Protocols.GameContext.CreateGame(false);
			Scripting.GameSession session = new Scripting.BatchBuilder().Add(new Entities.EmptyGameSystem()).ToBatch();
			Screens.AccessibilityScreen screen = new Screens.AccessibilityScreen();
			screen.BuildItems();
			session.Add(screen);
			screen.ReopenAccessibility(new Statistics.UpdateContext());
			Assert.Contains(session.EnumerateOfType<Entities.GameModeBase>(), mode => mode is Screens.AccessibilityScreen && mode != screen);
			Assert.Null(session.FindEntity<Screens.LanguageScreen>());
			session.Dispose();
		}

		/// <summary>
		/// On the first run with no stored region the online menu applies and shows the default
		/// region, and its updates keep showing it.
		/// </summary>
		[Fact]
		public void OnlineMenuKeepsShowingTheUnsavedDefaultRegionOnTheFirstRun()
		{
			GameHost.UseTempStorage();
			Protocols.GameContext.CreateGame(false);
			Scripting.GameSession session = new Scripting.BatchBuilder().Add(new Entities.EmptyGameSystem()).ToBatch();
			Entities.TrackMap map = new Entities.TrackMap();
			session.Add(map);
			Statistics.GameApp.IsFirstRun = true;
			try
			{
				Screens.OnlineLobbyScreen lobby = new Screens.OnlineLobbyScreen();
				lobby.BuildItems();
				session.Add(lobby);
				lobby.Apply(new Statistics.UpdateContext { Input = map });
				string region = Protocols.Strings.GetText(Protocols.Strings.Instance.RegionCN);
				Assert.Contains(lobby.GetChildren<Gameplay.BackActionButton>(), button => button.GetTextBox().GetText().EndsWith("\n" + region));
			}
			finally
			{
				Statistics.GameApp.IsFirstRun = false;
				session.Dispose();
			}
		}

		/// <summary>
		/// A game screen built over a session that already holds its world runs its frames in the
		/// debug-mode build as well, where its idle timer counts down to the demo video.
		/// </summary>
		[Fact]
		public void ScreenOverAnExistingSessionRunsAFrameInTheDebugBuild()
		{
			GameHost.UseTempStorage();
			Protocols.GameContext.CreateGame(true);
			Statistics.GameApp.Profiler = new Interop2.DemoPlatformService();
			Scripting.GameSession session = new Scripting.BatchBuilder().Add(new Entities.NetworkReplicator(new Scripting.EntityCreator(), Callbacks.ChannelKind.Option6, Callbacks.ChannelKind.Option7, Callbacks.ChannelKind.Option8)).Add(new Entities.EmptyGameSystem()).ToBatch();
			session.Add(new Entities.TrackMap());
			Statistics.IRenderer stack = new Statistics.IRenderer(null);
			stack.AddScreen(new GameplayScreen(session, new Game.Terrain.SaveTaskScene()));
			Protocols.GameContext.SetIsEditorMode(true);
			try
			{
				stack.Update(new Microsoft.Xna.Framework.GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.1)));
			}
			finally
			{
				Protocols.GameContext.SetIsEditorMode(false);
			}
			session.Dispose();
		}

		/// <summary>
		/// A worker sent to the nearest free worker (MoveToNearestTask) while no worker is free
		/// takes no step.
		/// </summary>
		[Fact]
		public void MoveToNearestTaskWithNoFreeWorkerTakesNoStep()
		{
			if (Protocols.GameContext.GetCurrent() == null)
			{
				Protocols.GameContext.CreateGame(false).MakeCurrent();
			}
			Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel = 0f;
			Scripting.GameSession session = new Scripting.GameSession();
			Entities.TrackMap map = new Entities.TrackMap();
			session.Add(map);
			Statistics.UpdateContext context = new Statistics.UpdateContext { Input = map };
			Assert.Null(new Presentation.MoveToNearestTask().Execute(context, new Gameplay.Worker(0, 0, null, -1)));
			session.Dispose();
		}

		/// <summary>
		/// A worker the planner sends to the engine (MoveToEngineTask) walks toward the engine's
		/// head car from across the map, the task run each frame as the planner runs it. The
		/// worker loads its model, so this runs in StartTests' window.
		/// </summary>
		internal static void WorkerSentToTheEngineWalksTowardIt()
		{
			Scripting.GameSession session = P6WagonsTests.LayTrack(4, 4, out Entities.TrackMap map, out Effects.Train train);
			Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel = 0f;
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			session.Add(worker);
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(15.5f, 2.5f, 0f);
			Presentation.MoveToEngineTask task = new Presentation.MoveToEngineTask();
			task.OnStart(worker, map);
			Statistics.UpdateContext context = new Statistics.UpdateContext { Input = map };
			for (int frame = 1; frame <= 60; frame++)
			{
				context.Time = new Microsoft.Xna.Framework.GameTime(System.TimeSpan.FromSeconds(frame * 0.05), System.TimeSpan.FromSeconds(0.05));
				task.Execute(context, worker);
				session.Update(context.Time);
			}
			// The head car stands at x 5 (its wagons dropped onto the track): the worker has come
			// more than two cells nearer in three seconds.
			Assert.True(worker.WorldPosition.X < 13.5f, "the worker stands at " + worker.WorldPosition + ", the engine at " + train.GetHeadPosition());
			session.Dispose();
		}
	}
}
