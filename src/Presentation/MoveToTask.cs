/*
 * Carries the worker's current item to a free tile and drops it there. Without a target tile, it
 * takes the first tile the predicate search accepts. With one, a best-score search favours tiles
 * close to it by Manhattan distance. For a TrackPiece, tiles on the worker's track chain and the
 * four tiles around its last piece are excluded. Execute plans again when the chosen tile stops
 * accepting the item, and places the item at that tile's centre on arrival.
 */
using System;
using System.Collections.Generic;
using Components;
using Discord;
using Entities;
using Game.Terrain;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    public class MoveToTask : AimingBehaviour
    {
        private GridPoint2 targetTile;

        private SceneObject carriedObject;

        private GridPoint2 chosenTile;

        private const float ReachDistance = 4f;

        /// <summary>
        /// Returns the item recorded in OnStart, not whatever the worker carries now.
        /// </summary>
        public SceneObject TargetObject()
        {
            return carriedObject;
        }

        public MoveToTask(GridPoint2 q)
        {
            targetTile = q;
        }

        /// <summary>
        /// An X of -1 marks no target tile, which selects the predicate search in Execute.
        /// </summary>
        public MoveToTask()
        {
            targetTile.X = -1;
        }

        public override void OnStart(Worker q, TrackMap r)
        {
            carriedObject = q.GetCarriedItem();
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }

            // A swapped or dropped item since OnStart aborts the task with LostCarriedItem.
            if (r.GetCarriedItem() != carriedObject)
            {
                return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.LostCarriedItem);
            }
            // Rebuilt every tick, so the excluded tiles follow the current track chain.
            HashSet<GridPoint2> hashSet = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());

            if (carriedObject is TrackPiece)
            {
                List<TrackPiece> list = q.Input.GetTrackChain(q.Input.TrackLocator(r.WorldPosition, r), null);
                foreach (TrackPiece current in list)
                {
                    hashSet.Add(TrackMap.ToTile(current.WorldPosition));
                }
                // The four tiles beside the chain's last piece are excluded as well.
                GridPoint2 kF = TrackMap.ToTile(list[list.Count - 1].WorldPosition);
                hashSet.Add(kF + new GridPoint2(0, 1));
                hashSet.Add(kF + new GridPoint2(0, -1));
                hashSet.Add(kF + new GridPoint2(1, 0));
                hashSet.Add(kF + new GridPoint2(-1, 0));
            }

            if (!HasPath() || !q.Input.CanPlaceNode(chosenTile, carriedObject, true, false, true))
            {
                if (targetTile.X == -1)
                {
                    LinkedList<Vector3> linkedList = q.Input.Pathfinder.FindPathToPredicate(r, r.WorldPosition, delegate(GridPoint2 q2)
                    {
                        if (hashSet.Contains(q2))
                        {
                            return false;
                        }
                        if (q.Input.CanPlaceNode(q2, carriedObject, true, false, true))
                        {
                            // The predicate records its match in chosenTile through the closure,
                            // so the path end and the drop tile agree.
                            chosenTile = q2;
                            return true;
                        }
                        // The second callback returns the squared distance from the track head to
                        // tile r2, plus 100 when r2's centre fails IsNearCenter.
                        return false;
                    }, (GridPoint2 q3, GridPoint2 r2) => ((q.Input.TrackLocator(r.Position2, r).GetHeadPosition() - q.Input.GetTileCenter(r2)).LengthSquared() + ((TrackMap.IsNearCenter(q.Input.GetTileCenter(r2), 0.9f) ? 0 : 100))), 40, -1, true);
                    if (linkedList != null)
                    {
                        SetPath(linkedList);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    LinkedList<Vector3> linkedList2 = q.Input.Pathfinder.FindBestScorePath(r, r.WorldPosition, delegate(GridPoint2 q2)
                    {
                        if (hashSet.Contains(q2))
                        {
                            return -1f;
                        }
                        if (q.Input.CanPlaceNode(q2, carriedObject, true, false, true))
                        {
                            // Example: with target (10,4), candidate (12,5) is 3 away and scores
                            // 1/4 = 0.25. Excluded or unplaceable tiles score -1.
                            int num = Math.Abs(targetTile.X - q2.X) + Math.Abs(targetTile.Y - q2.Y);
                            return 1f / (1f + num);
                        }
                        return -1f;
                    }, (GridPoint2 q3, GridPoint2 r2) => ((TrackMap.IsNearCenter(q.Input.GetTileCenter(r2), 0.9f) ? 1 : 100)), 30, -1);
                    if (linkedList2 != null && linkedList2.Count > 0)
                    {
                        // The best-score search does not report a tile, so chosenTile is taken
                        // from the path's final point.
                        chosenTile = TrackMap.ToTile(linkedList2.Last.Value);
                        SetPath(linkedList2);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            BehaviorResult<Worker> jl = base.Execute(q, r);
            // The item is dropped only when base.Execute returns null and the path did not fail;
            // the task then ends.
            if (jl == null && !PathFailed)
            {
                r.PlaceItem(q.Input, q.Input.GetTileCenter(chosenTile));
                return null;
            }
            return jl;
        }
    }
}
