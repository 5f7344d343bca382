/*
 * Picks where a falling object should land and spawns it as the train crosses this map section. On
 * each update Apply runs a countdown that starts once the train head passes the section's left
 * edge. When the countdown expires, TryPickTarget calls UpdateCandidates, which first calls
 * ComputeDistances to flood outward from the head tile over passable cells. The reachable cells
 * are then weighted into a table by tile type and by nearby workers, and one cell is drawn at
 * random from it. The distance grid, the candidate table and the timer are fields kept between
 * calls.
 */
namespace Effects {
    using Callbacks;
    using Components;
    using Contracts;
    using Discord;
    using Entities;
    using Game.Terrain;
    using Gameplay;
    using Layout;
    using Microsoft.Xna.Framework;
    using Profiles;
    using Protocols;
    using Screens;
    using TileMap = Screens.TileMap;
    using Rock = Game.Terrain.Rock;
    using HardRock = Game.Terrain.HardRock;
    using Scripting;
    using Statistics;
    using Wagons2;
    using System;
    using System.Linq;

    /// <summary>
    /// Runs as an updatable context attached to one TileMap section and spawns objects as its own
    /// children.
    /// </summary>
    internal class MoveTargetSelector : Context, IMovement, Scripting.IUpdatable {
        #region fields
        /// <summary>
        /// Multiplies the fall reach used to limit which flooded cells can become candidates.
        /// </summary>
        private const float SpawnRangeFactor = 1.5f;

        private TileMap                   map;
        private Loader                    random;
        /// <summary>
        /// Flood distances in section-local cells: 0 means unvisited and the start cell holds 1, so
        /// a stored value is the step count plus one.
        /// </summary>
        private int[,]                    distances;
        private Func<EnergyShield>        getHead;
        private int                       cachedWidth;
        private int                       cachedHeight;
        /// <summary>
        /// Stopped after each spawn and started again in Apply while the head is past the section's
        /// left edge.
        /// </summary>
        private Countdown                 spawnTimer = new Countdown(15f, Priority.Low, (Action)null, false);
        /// <summary>
        /// Weights per section-local cell. The table is a field and is not cleared between picks.
        /// </summary>
        private WeightedTable<GridPoint2> candidates = new WeightedTable<GridPoint2>();

        #endregion fields

        public MoveTargetSelector(TileMap parent, Func<EnergyShield> getHead, Loader random) : base(Switch.Off) {
            map          = parent;
            this.random  = random;
            this.getHead = getHead;
        }

        #region methods

        public Layer Layer() {
            return Scripting.Layer.Front;
        }

        /// <summary>
        /// The first time a cell is dequeued its value is fixed, and any later queue entries for it
        /// are skipped by the distances &gt; 0 test. Blocking tiles still get a value but do not
        /// pass it on to their neighbours.
        /// </summary>
        private void ComputeDistances() {
            var queue = new PriorityQueue<CountdownSnapshot<int, int, int>>();
            var head = getHead.Invoke();
            // Without a head the flood starts at the middle of the section. TrackMap.ToTile gives
            // a map-wide X, so OffsetX is removed below in both cases. For example, with OffsetX
            // 40 and width 30, the fallback start is X 55, which becomes local X 15.
            var pos = new GridPoint2(map.OffsetX + (map.GetWidth() / 2), map.GetHeight() / 2);
            if (head != null) {
                pos = TrackMap.ToTile(head.WorldPosition);
            }

            pos.X -= map.OffsetX;
            // The grid is reallocated only when the section size changes. Otherwise the same array
            // is reused.
            if (cachedWidth != map.GetWidth() || cachedHeight != map.GetHeight()) {
                distances = new int[map.GetWidth(), map.GetHeight()];
                cachedWidth = map.GetWidth();
                cachedHeight = map.GetHeight();
            }
            // Clears every cell of the 2D array, so distances from the previous pick cannot block
            // this flood.
            Array.Clear(distances, 0, cachedWidth * cachedHeight);
            // Entries are (value, x, y). Out-of-range neighbours are enqueued freely and dropped
            // when they are dequeued.
            queue.Enqueue(PairFactory.Create(1, pos.X, pos.Y));

            while (queue.GetCount() > 0) {
                var current = queue.Dequeue();
                var cell = new GridPoint2(current.Second, current.Third);
                // check collision
                if (cell.X < 0 ||
                    cell.Y < 0 ||
                    cell.X >= map.GetWidth() ||
                    cell.Y >= map.GetHeight() ||
                    distances[cell.X, cell.Y] > 0)
                    continue;
                // The value is recorded before the blocking tests, so blocked cells count as
                // reached and can still become candidates.
                distances[cell.X, cell.Y] = current.First;
                var tile = map.tiles[cell.X, cell.Y];
                // Crater and terrain tiles always pass the flood on. Plants with a PropertyState,
                // undepleted rocks, block objects and hard rock stop it.
                if (tile is CraterTile || tile is TerrainTile) {
                    // cant be overriden
                } else {
                    // simple types (block,track,ghost block)
                    if (tile is Plant) {
                        if ((tile as Plant).GetComponent<PropertyState>() != null) {
                            continue;
                        }

                    } else if (tile is Rock) {
                        if ((tile as Rock).GetComponent<ObjectProperty>()?.IsDepleted == false) {
                            continue;
                        }

                    } else if (tile is BlockObject || tile is HardRock) {
                        continue;
                    }
                }
                // For example, a start cell at (3,5) with value 1 pushes (3,6), (3,4), (4,5) and
                // (2,5) with value 2.
                var value = current.First + 1;
                var kf = cell + new GridPoint2(0, 1);
                queue.Enqueue(PairFactory.Create(value, kf.X, kf.Y));
                kf = cell + new GridPoint2(0, -1);
                queue.Enqueue(PairFactory.Create(value, kf.X, kf.Y));

                kf = cell + new GridPoint2(1, 0);
                queue.Enqueue(PairFactory.Create(value, kf.X, kf.Y));
                kf = cell + new GridPoint2(-1, 0);
                queue.Enqueue(PairFactory.Create(value, kf.X, kf.Y));
            }
        }

        /// <summary>
        /// Three passes. Every reachable cell within reach gets weight one. Each tile's type-based
        /// weight is then written into the in-reach cells of its 5×5 window. Cells around each
        /// worker are finally set to 1.3, with only a bounds check.
        /// </summary>
        private void UpdateCandidates(TrackMap trackMap, Vector3 direction) {
            ComputeDistances();
            // direction.Z is negative and at most -1/√2 after normalising (r, 0, -1) with r in [0,
            // 1). The reach therefore runs from 1.5·InitialHeight at r = 0 up to under about
            // 2.12·InitialHeight.
            var reach = -SpawnRangeFactor * Meteor.InitialHeight / direction.Z;

            for (int i = 0; i < map.GetWidth(); i++) {
                for (int j = 0; j < map.GetHeight(); j++) {
                    if (distances[i, j] > 0 && distances[i, j] < reach) {
                        candidates.AddOrSet(new GridPoint2(i, j), Scalar.One());
                    }
                }
            }

            // Track and undepleted obstacles weigh 1.3, unbridged craters and hard rock weigh
            // 0.75, and disabled track weighs 0. Terrain holding a character or a tool, or lacking
            // a hub, also weighs 0. Anything else weighs 1.
            for (int i = 0; i < map.GetWidth(); i++) {
                for (int j = 0; j < map.GetHeight(); j++) {
                    float value = 1f;
                    var tile = map.tiles[i, j];
                    if (tile.GetComponent<TrackPiece>()?.IsDisabled ?? false) {
                        value = 0f;
                    } else if (tile.GetComponent<TrackPiece>() != null) {
                        value = 1.3f;
                    } else {
                        var other = map.tiles[i, j];
                        if (other is CraterTile) {
                            if ((other as CraterTile).GetComponent<BridgeSupport>() == null) {
                                value = 0.75f;
                            }
                        } else if (other is HardRock) {
                            value = 0.75f;
                        } else if (other is TerrainTile) {
                            if ((other as TerrainTile).GetComponent<Character>() != null || (other as TerrainTile).GetComponent<Tool>() != null || (other as TerrainTile).GetComponent<Hub>() == null) {
                                value = 0f;
                            }
                        } else if (other is Plant) {
                            if ((other as Plant).GetComponent<PropertyState>() != null) {
                                value = 1.3f;
                            }
                        } else if (other is Rock) {
                            if ((other as Rock).GetComponent<ObjectProperty>()?.IsDepleted == false) {
                                value = 1.3f;
                            }
                        }
                    }
                    GridPoint2 kf = new GridPoint2(i, j);
                    // The tile's weight spreads to neighbours whose DistanceTo from it is under 4,
                    // and only to those already in reach. Scan order decides which tile's value a
                    // shared cell receives last.
                    for (int k = i - 2; k <= i + 2; k++) {
                        for (int l = j - 2; l <= j + 2; l++) {
                            GridPoint2 neighbour = new GridPoint2(k, l);
                            if (kf.DistanceTo(neighbour) >= 4)
                                continue;
                            if (k < 0 || l < 0 || k >= map.GetWidth() || l >= map.GetHeight() ||
                                distances[k, l] <= 0 || distances[k, l] >= reach)
                                continue;
                            candidates.AddOrSet(neighbour, value);
                        }
                    }
                }
            }

            var workers = trackMap.GetUnits();
            foreach (var worker in workers) {
                var kf = TrackMap.ToTile(worker.WorldPosition);
                // Worker positions come back map-wide, so they are shifted into section-local X
                // like the head.
                kf.X -= map.OffsetX;
                for (int k = kf.X - 2; k <= kf.X + 2; k++) {
                    for (int l = kf.Y - 2; l <= kf.Y + 2; l++) {
                        GridPoint2 neighbour = new GridPoint2(k, l);
                        if (kf.DistanceTo(neighbour) >= 4)
                            continue;
                        if (k < 0 || l < 0 || k >= map.GetWidth() || l >= map.GetHeight())
                            continue;
                        candidates.AddOrSet(neighbour, 1.3f);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and a zero target when no candidate has positive weight. The headX
        /// argument is not read.
        /// </summary>
        private bool TryPickTarget(Vector3 direction, float headX, TrackMap trackMap, out Vector3 target) {
            direction.Normalize();
            // Because direction.Z is negative, the offset's X has the opposite sign to
            // direction.X. The target is shifted horizontally by that amount from the chosen cell.
            var offset = direction * (Meteor.InitialHeight / direction.Z);
            UpdateCandidates(trackMap, direction);
            if (!candidates.HasPositiveWeight()) {
                target = Vector3.Zero;
                return false;
            }

            GridPoint2 cell = candidates.PickFrom(random);
            // Tags the chosen tile by appending "X" to its label. The label grows by one per pick
            // of that tile.
            map.tiles[cell.X, cell.Y].Label += "X";

            // Adding 0.5 centres the target in the cell, and adding OffsetX converts it back to
            // map-wide X. Z is zero.
            target = new Vector3(cell.X + offset.X + 0.5f + map.OffsetX, cell.Y + offset.Y + 0.5f, 0f);
            return true;
        }

        /// <summary>
        /// Uses the first train's head X against the section bounds to start the timer and to put
        /// this context to sleep.
        /// </summary>
        public void Apply(UpdateContext context) {
            Train train = context.Input.Tracks.FirstOrDefault();
            // The timer is given the context before the zoom-area return, so it is updated even on
            // frames that return early.
            spawnTimer.ApplyState(context);
            if (((SceneObject)train.GetTender()).IsInZoomArea) {
                return;
            }

            if (map.Removed) {
                SetAwake(false);
                return;
            }

            if (spawnTimer.IsExpired) {
                // The random X in [0, 1) tilts the fall from straight down, since Z is fixed at
                // -1.
                var direction = new Vector3((float)random.NextDouble(), 0f, -1f);
                Vector3 target;
                if (TryPickTarget(direction, train.GetHeadPosition().X, context.Input, out target)) {
                    if (GameContext.AllowTelemetry) {
                        AddChild(new OffsetWagon(target, direction));
                    } else {
                        AddChild(new Meteor(target, direction));
                    }
                }
                // The timer is stopped even when no target was found, so a new wait begins on the
                // next start.
                spawnTimer.Stop();
            }

            // Restarts the countdown only once the head has passed the section's left edge and the
            // timer is idle.
            if (train.GetHeadPosition().X > map.OffsetX && !spawnTimer.IsRunning) {
                spawnTimer.Start();
            }

            // Once the head passes the right edge the selector goes to sleep and stops spawning.
            if (train.GetHeadPosition().X > map.OffsetX + map.GetWidth()) {
                SetAwake(false);
                return;
            }
        }
        #endregion
    }
}
