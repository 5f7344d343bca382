using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Effects;
using Entities;
using Layout;
using Protocols;
using Statistics;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The endless round P4LayoutTests left in play: its first stop queued the next section (the
	/// next biome's layers blended with the current one's, LayerBlendGenerator), which the map
	/// worker must finish, or the round hangs at the station.
	/// </summary>
	internal static class StationTests
	{
		internal static void NextSectionIsGenerated(GameApp game)
		{
			GameplayScreen2 play = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>();
			Scripting.GameSession session = (Scripting.GameSession)typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(play);
			Components.Mode level = session.FindEntity<Components.Mode>();
			Rendering.MessagePump pump = (Rendering.MessagePump)typeof(LevelBase).GetField("ActionQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
			FieldInfo ready = typeof(Rendering.MessagePump).GetField("readyLevels", BindingFlags.NonPublic | BindingFlags.Instance);
			Rendering.MessagePump.Paused = false;
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			while (level.FindJob<LayerBlendGenerator.BlendedLayer>() == null && !((IEnumerable<Rendering.LevelBase>)ready.GetValue(pump)).Any(part => part is LayerBlendGenerator.BlendedLayer) && watch.Elapsed.TotalSeconds < 60)
			{
				System.Threading.Thread.Sleep(50);
			}
			Rendering.MessagePump.Paused = true;
			Assert.True(watch.Elapsed.TotalSeconds < 60);
		}

		/// <summary>
		/// Leaving the station (Placing) attaches the blended section waited for above, a terminal part: it takes
		/// the last section's place, and the sections before it, with the train's track and the
		/// station, stay on the map.
		/// </summary>
		internal static void ContinuedRoundKeepsItsSections(GameApp game)
		{
			GameplayScreen2 play = GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>();
			Scripting.GameSession session = (Scripting.GameSession)typeof(GameplayScreen2).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(play);
			Components.EndlessRougeScene level = session.FindEntity<Components.EndlessRougeScene>();
			List<Screens.TileMap> before = session.FindEntity<TrackMap>().GetMapParts().ToList();
			typeof(Components.EndlessRougeScene).GetMethod("SetState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(level, new object[] { System.Enum.Parse(typeof(Components.EndlessRougeScene).GetNestedType("RunState", BindingFlags.NonPublic), "Placing") });
			((LevelBase)level).WaitForMapParts();
			Rendering.MessagePump.Paused = true;
			List<Screens.TileMap> after = session.FindEntity<TrackMap>().GetMapParts().ToList();
			Assert.Equal(before.Take(before.Count - 1), after.Take(after.Count - 1));
			Assert.Equal(before.Last().OffsetX, after.Last().OffsetX);
		}

		/// <summary>
		/// The help cheat (ShowHelp) lays the path the map computes from the end of the train's
		/// track: on a straight track whose last piece is still selectable, as laid, the path
		/// starts at that piece and runs straight on to the train's next cell, not round it from
		/// the piece before.
		/// </summary>
		internal static void HelpRouteGoesOnFromTheTrackEnd(GameApp game)
		{
			Scripting.GameSession session = P6WagonsTests.LayTrack(4, 2, out TrackMap map, out Effects.Train train);
			train.SetNextCell(new Discord.GridPoint2(12, 5));
			map.RecomputeOptimalPaths();
			Assert.Equal("5,5 6,5 7,5 8,5 9,5 10,5 11,5 12,5", string.Join(" ", map.OptimalPaths[train].Select(cell => cell.X + "," + cell.Y)));
			session.Dispose();
		}

		/// <summary>
		/// A track laid on a bridge stands on the bridge, not on the crater: the map finds it there
		/// (FindTrackAt takes the thing on the ground's holder), so the next piece links to it and
		/// the help route does not tear the bridge down as an unconnected cell.
		/// </summary>
		internal static void TrackOnABridgeIsTheCellsTrack(GameApp game)
		{
			Scripting.GameSession session = P6WagonsTests.LayTrack(4, 4, out TrackMap map, out Effects.Train train);
			// A worker puts a wood block down on water: it becomes a bridge there.
			Gameplay.Worker worker = new Gameplay.Worker(0, 0, null, -1);
			session.Add(worker);
			map.GetPartAtColumn(12).SetTile(12, 8, new Game.Terrain.CraterTile(Contracts.Kind.Option1, new Discord.GridPoint2(12, 8)));
			map.PlaceNode(new Game.Terrain.MaterialBlock(Game.Terrain.MaterialBlock.MaterialKind.Wood, Game.Terrain.MaterialBlock.WoodType.Dark), 12, 7, false);
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(11.7f, 7.5f, 0f);
			worker.InteractAt(map, worker.GetCarryPoint());
			Assert.NotNull(worker.GetCarriedItem());
			worker.Position2 = new Microsoft.Xna.Framework.Vector3(11.7f, 8.5f, 0f);
			Assert.True(worker.PlaceItem(map, worker.GetCarryPoint()));
			Assert.NotNull(map.GetTileAt(new Discord.GridPoint2(12, 8)).FindChild<Game.Terrain.BridgeSupport>());
			Discord.GridPoint2 cell = new Discord.GridPoint2(6, 5);
			map.GetPartAtColumn(6).SetTile(6, 5, new Game.Terrain.CraterTile(Contracts.Kind.Option1, cell));
			Assert.True(map.CanPlaceOnPart(new Game.Terrain.MaterialBlock(Game.Terrain.MaterialBlock.MaterialKind.Wood, Game.Terrain.MaterialBlock.WoodType.Dark), map.GetTileCenter(cell), false));
			// The worker lays a piece it carries there.
			Game.Terrain.TrackPiece piece = new Game.Terrain.TrackPiece();
			piece.Parent = worker;
			worker.Position2 = map.GetTileCenter(cell) - new Microsoft.Xna.Framework.Vector3(0.8f, 0f, 0f);
			Assert.True(worker.PlaceItem(map, worker.GetCarryPoint(), map.GetTrackAt(new Discord.GridPoint2(5, 5))));
			Assert.Same(piece, map.GetTrackAt(cell));
			Assert.Same(train, piece.ConnectedRail);
			session.Dispose();
		}

		/// <summary>
		/// The station's lobby stand is its 9 x 2.5 box beside the station however often the layout
		/// runs: a worker a few cells to its left is not on it.
		/// </summary>
		internal static void LobbyStandKeepsItsBox(GameApp game)
		{
			Screens.Station station = new Screens.Station();
			station.UpdateLayout(new Discord.GridPoint2(20, 5), null);
			station.UpdateLayout(new Discord.GridPoint2(20, 5), null);
			Assert.True(station.GetLobbyHint().Contains(new Microsoft.Xna.Framework.Vector3(26f, -1f, 0f)));
			Assert.False(station.GetLobbyHint().Contains(new Microsoft.Xna.Framework.Vector3(22f, -1f, 0f)));
		}
	}
}
