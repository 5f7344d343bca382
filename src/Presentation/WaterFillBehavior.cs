/*
 * Takes a worker carrying a Breakable to water and fills it. FindWaterTile plans a path to a tile
 * next to a flat crater, or to a tile holding an OptionSetting, and aims at the chosen tile's
 * centre. After aiming completes, each call holds the worker still and runs the item's action
 * whenever the item allows it. The behaviour ends once the item reports IsFilled.
 */
using Microsoft.Xna.Framework;

using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class WaterFillBehavior : AimingBehaviour
    {
        /// <summary>
        /// Set once aiming completes and never cleared, so later calls go straight to filling.
        /// </summary>
        bool found;

        public WaterFillBehavior() : base()
        {
        }

        private bool IsEasyToWater(WorldObject cur)
        {
            return cur is CraterTile && BiomeExtensions.IsFlat(cur.GetKind());
        }

        private bool FindWaterTile(Worker worker, TrackMap map)
        {
            // The tile that satisfied the most recent accepting predicate call; it stays
            // InvalidTile if no call accepts.
            var selected = GridPoint2.InvalidTile;
            var path = map.Pathfinder.FindPathToPredicate(worker, worker.WorldPosition, (end) =>
            {
                int x = end.X;
                int y = end.Y;
                bool above = this.IsEasyToWater(map.GetTileAtCell(x, y + 1));
                bool below = this.IsEasyToWater(map.GetTileAtCell(x, y - 1));
                bool left = this.IsEasyToWater(map.GetTileAtCell(x - 1, y));
                bool right = this.IsEasyToWater(map.GetTileAtCell(x + 1, y));
                bool onSetting = map.GetTileAtCell(x, y).Child is OptionSetting;

                // Checks in order above, below, left, right, then the tile itself if it holds an
                // OptionSetting; the first match wins.
                if (above)
                {
                    selected = new GridPoint2(x, y + 1);
                    return true;
                }
                if (below)
                {
                    selected = new GridPoint2(x, y - 1);
                    return true;
                }
                if (left)
                {
                    selected = new GridPoint2(x - 1, y);
                    return true;
                }
                if (right)
                {
                    selected = new GridPoint2(x + 1, y);
                    return true;
                }
                if (onSetting)
                {
                    selected = new GridPoint2(x, y);
                    return true;
                }
                return false;
            }, (cur, next) => (map.TrackLocator(((SceneNode)worker).Position2, worker).GetHeadPosition() - map.GetTileCenter(next)).LengthSquared(), 30, -1, true);

            if (path != null)
            {
                this.SetPath(path, map.GetTileCenter(selected));
                return true;
            }
            return false;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0F)
                return null;

            // A null carried item also fails this check and triggers LostCarriedItem.
            if (!(worker.GetCarriedItem() is Breakable))
            {
                return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.LostCarriedItem);
            }

            if ((worker.GetCarriedItem() as Breakable).IsFilled())
                return null;

            // Plans only when there is no current path; a failed search falls back with
            // NoWaterAccess.
            if (!this.HasPath() && !this.FindWaterTile(worker, context.Input))
            {
                return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoWaterAccess);
            }

            if (!this.found)
            {
                var result = this.TryAim(context, worker);
                if (result == null)
                    this.found = true;
                else
                    return result;
            }

            ((PhysicsBody)worker).Thrust(Vector3.Zero);
            var carried = worker.GetCarriedItem() as Breakable;
            if (carried.CanInteractWith(worker, null))
            {
                carried.ProcessAction(context, worker, null);
            }

            return this;
        }

        /// <summary>
        /// Stops the worker's motion when the behaviour ends.
        /// </summary>
        public override void OnEnd(Worker worker, TrackMap map)
        {
            base.OnEnd(worker, map);
            worker.ResetMotion();
        }
    }
}
