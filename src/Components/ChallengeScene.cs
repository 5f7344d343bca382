/*
 * Runs a single-player challenge level in which a train drives rightward along prebuilt track
 * until it reaches a finish column. The constructor builds the grid, collects at least four spawn
 * targets and fixes the finish column. The train is assigned only in CreateTrain, which StartGame
 * calls, so AttachChildren(true), UpdateFrame and HasFinished depend on StartGame having run
 * first. AttachChildren lays the first five track pieces under the train and starts it, and
 * UpdateFrame stops it, locks the track and records the finish piece. teamCount is kept in step
 * through teamCountSync, which Initialize creates and Serialize writes first.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Callbacks;
using Contracts;
using Effects;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Profiles;
using Rendering;
using Screens;
using Statistics;

namespace Components
{
    class ChallengeScene : Effects.LevelBase
    {
        /// <summary>
        /// Writes teamCountSync ahead of the inherited stores and Slot, all in this fixed sequence.
        /// </summary>
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(teamCountSync, MapStore, ValueStore, ModeStore, TimerStore, TerrainStore, ActionStore, StepStore, PlayerStore, TimeStore, CountStore, PausedStore, TickStore, BoardStore, Slot);
        }
        [SpecialName] public override int GetPlayerCount()   => 1;
        [SpecialName] public override int GetTeamCount()     => teamCount;

        /// <summary>
        /// Starts at -1 and is set to 0 by UpdateFrame once the laid track reaches finishX.
        /// </summary>
        private int teamCount = -1;

        public override GameEngine.GameMode GetGameMode() => GameEngine.GameMode.Challenge;

        public override void Initialize()
        {
            base.Initialize();
            // The getter and setter cast the owner back to ChallengeScene, so the value read and
            // written is this scene's teamCount field.
            teamCountSync = LqFactory.Create<int>(Priority.High,
                q => ((ChallengeScene) q).teamCount,
                (q, r) => ((ChallengeScene) q).teamCount = r);
        }

        public ChallengeScene(TrackMap q, SaveCode r) : base(q, r)
        {
            var u = new GridView();
            grid = u;
            // SpawnUnit indexes this list by player index.
            spawnPoints = u.GetContentsOfType<TargetBlock>();

            // Four targets are required because SpawnUnit looks up spawnPoints[q] by player index.
            if (spawnPoints.Count < 4)
                throw new Exception("you should build 4 spawnpoints on the mappatch!");

            var v = new PlayLevel(u, Kind.Option1);
            var w = new Screens.TileMap(0, v, null, 10);

            // With a null TrackMap the tile map is built but never registered.
            if (q != null)
                q.AddMapPart(w);

            // Example: a grid 40 wide gives a finish column at X = 32.
            finishX = u.Width() - 8;
        }

        protected override void AttachChildren(bool q)
        {
            base.AttachChildren(q);

            if (q)
            {
                // u[0] below assumes the grid holds at least one TrackPiece.
                var u = grid.GetContentsOfType<TrackPiece>();

                var v = u[0];
                // Picks the leftmost piece by X. On equal X the earlier piece in the list is kept,
                // because the comparison is strict.
                foreach (var w in u)
                {
                    if (w.Position2.X < v.Position2.X)
                    {
                        v = w;
                    }
                }

                if (v.EndDirection != TrackPiece.Direction.Right)
                {
                    throw new Exception("The first two tracks must be horizontal to determine the track direction");
                }

                train.TryAppendCar(v, true, false);

                // Appends four more cars, five in all. Each lookup goes to the tile under the
                // previous piece's end point, so the pieces must join end to end.
                for (int x = 0; x < 4; x++)
                {
                    v = Map.GetTrackAt(TrackMap.ToTile(v.EndPoint()));
                    if (v != null)
                    {
                        train.TryAppendCar(v, true, false);
                    }
                    else
                    {
                        throw new Exception("there should be at least 5 initial tracks");
                    }
                }

                train.AddDefaultWagons();

                // The refresh is scheduled with zero delay before the train starts running.
                train.ScheduleRefresh(0f);
                train.StartRunning();
            }
        }

        public override bool StartGame(EntityManager q, int r, bool s)
        {
            MessagePump.Paused = false;
            CreateTrain(grid);

            foreach (var t in spawnPoints)
            {
                // Places a node on the tile under each spawn target.
                Map.PlaceNodeAt(null, TrackMap.ToTile(t.Position2), false);
            }

            return true;
        }

        public override Worker SpawnUnit(int q, int r, Controller s)
        {
            var t = new Worker(q, r, s, -1);
            // Spawn coordinates are cut to integers before the unit is placed.
            PlaceUnit(t, (int) spawnPoints[q].Position2.X, (int) spawnPoints[q].Position2.Y);

            return t;
        }

        private void CreateTrain(ControlBase q)
        {
            // The train receives the track count taken before it is added to Map.Tracks.
            train = new Train(Map.Tracks.Count());
            Map.Tracks.Add(train);
        }

        /// <summary>
        /// finishTrack stays null until UpdateFrame sets it, so before then only AllWagonsReady can
        /// end the game.
        /// </summary>
        public override bool HasFinished()                => train.AllWagonsReady() || train.GetHeadCar() == finishTrack;

        protected override void UpdateFrame(UpdateContext q)
        {
            // Once the head passes the finish column, the speed limit drops to zero.
            if (train.GetHeadPosition().X >= finishX)
            {
                train.SetSpeedLimit(0f);
            }

            var t = Map.GetTrackChain(train, null);

            // This check runs after the one above in the same frame. When both conditions hold,
            // the limit ends the frame at 1, the laid pieces become unselectable, and the last
            // piece becomes finishTrack.
            if (t[t.Count - 1].EndEdge().X >= finishX)
            {
                train.SetSpeedLimit(1f);

                foreach (var u in t)
                {
                    u.Selectable = false;
                }

                finishTrack = t[t.Count - 1];
                teamCount = 0;
            }
        }

        /// <summary>
        /// Ignores both arguments and returns the scene's single train.
        /// </summary>
        public override Train CreateEntity(Vector3 q, SceneObject r)   => train;

        /// <summary>
        /// The head's X position is the base value; it is 0 before CreateTrain has run.
        /// </summary>
        protected override float GetBaseValue()
        {
            if (train != null)
            {
                return train.GetHeadPosition().X;
            }

            return 0f;
        }

        public override Type GetUnitType()
        {
            // With no map parts the uniform map type is used, otherwise WeightedGrid.
            if (Map.GetMapParts().GetCount() == 0)
            {
                return typeof(UniformGenerator.UniformMap);
            }

            return typeof(WeightedGrid);
        }

        private ControlBase grid;

        private List<TargetBlock> spawnPoints;
        private                     int                     finishX;
        private                     TrackPiece              finishTrack;
        private                     Train                   train;

        private Sender teamCountSync;
    }
}
