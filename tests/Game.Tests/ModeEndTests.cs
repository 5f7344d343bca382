using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rendering;
using Scripting;
using Statistics;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The modes the lobby's mode picker or a save code typed into its seed field reach besides
	/// tutorial, endless and quick, each built from a seed by the world generation screen and played
	/// on the local game screen to the end its level's rule reads; and a bot's task sequence. These
	/// go on in StartTests' window.
	/// </summary>
	internal static class ModeEndTests
	{
		internal static void ModesReachTheirEnd(GameApp game)
		{
			BotMinesTheIronRockAndItsIronLiesOnItsCell();
			// King of the hill: both bases' trains run from the start on their few pieces of
			// track; the first one wrecked ends the match.
			BotModeTests.Play(game, GameMode.KingOfTheHill, true, out Effects.LevelBase hill, out TrackMap hillMap);
			Assert.NotNull(BotModeTests.RunToResult(game));
			Assert.Contains(hillMap.Tracks, train => train.AllWagonsReady());
			QuickVersusMergedLanesRaceToTheirEnd(game);
			// The endless rules (Halloween's and the lobby's endless run) and the sandbox end when
			// their train is wrecked at the end of its track: the game screen then shows the result.
			// A player who has seen their introductions gets no hints over the game.
			Protocols.GameContext.GetCurrent().GetSettings().SetBool("EndlessIntroductionBeta", true);
			Protocols.GameContext.GetCurrent().GetSettings().SetBool("SandboxIntroduction", true);
			foreach (GameMode mode in new[] { GameMode.Halloween, GameMode.Sandbox })
			{
				BotModeTests.Play(game, mode, true, out Effects.LevelBase level, out TrackMap map);
				if (mode == GameMode.Sandbox)
				{
					// The sandbox starts at its station, the view's focus held until every worker
					// stands on the continue stand: the player walks there on its keys.
					Worker player = map.GetUnits().Single();
					Vector3 placed = player.WorldPosition;
					List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
					down.Add(Keys.Right);
					for (int frame = 0; frame < 150 && player.WorldPosition.X <= placed.X + 0.5f; frame++)
					{
						BotModeTests.Run(game, 1);
					}
					down.Clear();
					Assert.True(player.WorldPosition.X > placed.X + 0.5f, "the sandbox player stands at " + player.WorldPosition);
					// An engine from the station's engine shelf, carried onto the train's engine,
					// becomes the train's class (the biome of the sandbox's next section).
					Screens.Station station = (Screens.Station)level.GetType().GetMethod("GetEvaluator").Invoke(level, null);
					Post shelf = (Post)typeof(Screens.Station).GetField("enginePost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(station);
					Protocols.GameContext.GetCurrent().GetMenuController().unlockedAchievements.Add(Kind.Option2);
					shelf.ResetToFirstPage();
					shelf.RequestRefresh();
					BotModeTests.Run(game, 2);
					Vector3 slot = new Vector3((int)shelf.WorldPosition.X + 5.5f, (int)shelf.WorldPosition.Y - 1.5f, 0f);
					Wagons.LinkedLocomotive engine = (Wagons.LinkedLocomotive)map.GetNodeOnTile(TrackMap.ToTile(slot));
					player.InteractAt(map, slot);
					Assert.Same(engine, player.GetCarriedItem());
					player.InteractAt(map, map.Tracks[0].GetWagonList()[0].WorldPosition);
					BotModeTests.Run(game, 2);
					Assert.Equal(((Components.SceneObject)engine).GetLayer(), map.Tracks[0].GetTrainClass());
				}
				BotModeTests.Run(game, 10);
				Assert.False(level.HasFinished());
				foreach (WagonBase wagon in map.Tracks[0].GetWagonList())
				{
					wagon.SetWrecked(true);
				}
				Assert.True(level.HasFinished());
				Assert.True(BotModeTests.RunToResult(game) != null, mode + " shows no result");
			}
			// Time attack: with its introduction seen, the train runs off its ten start tracks
			// and is wrecked at their end, which ends the run on the result screen. The game's clock
			// runs at most a frame's time per frame on an idle machine: that takes thousands of frames.
			Protocols.GameContext.GetCurrent().GetSettings().SetBool("timeIntroduction", true);
			BotModeTests.Play(game, GameMode.TimeAttack, true, out Effects.LevelBase timed, out TrackMap timedMap);
			for (int frame = 0; frame < 6000 && !timed.HasFinished(); frame++)
			{
				game.RunOneFrame();
			}
			Assert.True(timedMap.Tracks[0].AllWagonsReady());
			Assert.NotNull(BotModeTests.RunToResult(game));
			HelperBotGoesToWorkBesideThePlayer(game);
			// The debug playground has no track of its own and never ends: its frames of play run on.
			BotModeTests.Play(game, GameMode.DebugPlayground, true, out Effects.LevelBase playground, out TrackMap field);
			BotModeTests.Run(game, 30);
			Assert.False(playground.HasFinished());
			Assert.NotNull(Protocols.GameContext.GetCurrent().GetRenderer().Find<GameplayScreen2>());
		}

		/// <summary>
		/// Quick versus on the merged map, with the lobby's helper bot as the second player: both
		/// lanes' trains start on as much track, the second on the map's second half (11 rows
		/// down, ErosionGenerator.Scale columns right); the second train wrecked ends the race on the
		/// result screen.
		/// </summary>
		private static void QuickVersusMergedLanesRaceToTheirEnd(GameApp game)
		{
			BotModeTests.Play(game, GameMode.QuickVSMerged, true, out Effects.LevelBase level, out TrackMap map, true);
			BotModeTests.Run(game, 10);
			Assert.Equal(2, map.Tracks.Count);
			Assert.NotEmpty(map.GetTrackChain(map.Tracks[1], null));
			Assert.Equal(map.GetTrackChain(map.Tracks[0], null).Count, map.GetTrackChain(map.Tracks[1], null).Count);
			Assert.True(map.Tracks[1].GetHeadPosition().Y > 10);
			Assert.False(level.HasFinished());
			foreach (WagonBase wagon in map.Tracks[1].GetWagonList())
			{
				wagon.SetWrecked(true);
			}
			Assert.True(level.HasFinished());
			Assert.NotNull(BotModeTests.RunToResult(game));
		}

		/// <summary>
		/// The lobby adds a helper bot to a lone player's endless round: its entry carries the bot
		/// id, which the level's placing reads to switch the bot's planner on; the bot walks to work.
		/// </summary>
		private static void HelperBotGoesToWorkBesideThePlayer(GameApp game)
		{
			Protocols.GameContext.GetCurrent().GetSettings().SetBool("BotIntroduction", true);
			BotModeTests.Play(game, GameMode.EndlessRouge, true, out Effects.LevelBase level, out TrackMap map, true);
			Worker helper = Assert.Single(map.GetUnits(), worker => worker.stateMachine.IsActive());
			Assert.Equal(Profiles.AssetLibrary.LevelCount, helper.GetWorkerId());
			Vector3 placed = helper.Position2;
			for (int frame = 0; frame < 300 && (helper.Position2 - placed).Length() < 0.5f; frame++)
			{
				game.RunOneFrame();
			}
			Assert.True((helper.Position2 - placed).Length() >= 0.5f);
		}

		/// <summary>
		/// A bot holding the pickaxe, its planner set on iron (WaterFocus), beside a few pieces of
		/// track: the planner gives it a ChopTask, which walks it to the iron rock and mines it to
		/// the end. The mined rock's iron lies on its cell, where empty hands take it up.
		/// </summary>
		private static void BotMinesTheIronRockAndItsIronLiesOnItsCell()
		{
			ISession connections = (ISession)Activator.CreateInstance(typeof(TrackMap).Assembly.GetType("Entities.ConnectionResolver"));
			GameSession session = new BatchBuilder().Add(new PhysicsSystem()).Add(connections).Add(new SceneRenderer()).Add(new OrderedUpdateSystem(false)).Add(new EntityUpdater()).Add(new EmptyGameSystem()).ToBatch();
			TrackMap map = new TrackMap();
			session.Add(map);
			map.AddMapPart(new Screens.TileMap(0, new PlayLevel(new ControlBase(20, 10, true, Kind.Option1), Kind.Option1), null, 10));
			Effects.Train train = new Effects.Train(0);
			session.Add(train);
			map.Tracks.Add(train);
			map.TrackLocator = (position, node) => train;
			for (int x = 2; x < 10; x++)
			{
				map.PlaceNode(new TrackPiece(), x, 5, false);
				if (x < 5)
				{
					train.TryAppendCar(map.GetTrackAt(new Discord.GridPoint2(x, 5)), true, false);
				}
			}
			train.ResetWagons();
			train.ScheduleRefresh(0f);
			ObjectProperty rock = new ObjectProperty();
			map.PlaceNode(rock, 9, 2, false);
			map.PlaceNode(new Gameplay.Rock(), 5, 2, false);
			Worker bot = new Worker(0, 0, null, -1);
			session.Add(bot);
			bot.Position2 = new Vector3(4.7f, 2.5f, 0f);
			// The planner's tasks keep to cells in view: the view looks at these, wherever the
			// rounds before left it, and no station's view is up.
			Protocols.GameContext.GetCurrent().GetViewManager().Camera.MoveX(6f);
			Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel = 0f;
			bot.InteractAt(map, bot.GetCarryPoint());
			Assert.NotNull(bot.GetCarriedItem());
			bot.stateMachine.Mode = WagonWorkPlanner.WorkMode.WaterFocus;
			bot.stateMachine.SetActive(true);
			double clock = 0;
			int reached = -1;
			for (int frame = 0; frame < 600 && !rock.IsDepleted; frame++)
			{
				clock += 0.05;
				session.Update(new GameTime(TimeSpan.FromSeconds(clock), TimeSpan.FromSeconds(0.05)));
				if (reached < 0 && (bot.Position2 - rock.WorldPosition).Length() < 1f)
				{
					reached = frame;
				}
			}
			Assert.True(rock.IsDepleted);
			// The path's steps are walked at the worker's walking speed: the four cells to the rock
			// take well under five seconds.
			Assert.InRange(reached, 0, 100);
			bot.stateMachine.SetActive(false);
			Assert.True(bot.PlaceItem(map, map.GetTileCenter(new Discord.GridPoint2(7, 0))));
			bot.Position2 = rock.WorldPosition - new Vector3(0.8f, 0f, 0f);
			bot.InteractAt(map, bot.GetCarryPoint());
			Assert.NotNull(bot.GetCarriedItem());
			Assert.Equal(MaterialBlock.MaterialKind.Stone, ((MaterialBlock)bot.GetCarriedItem()).GetKind());
			session.Dispose();
		}
	}
}
