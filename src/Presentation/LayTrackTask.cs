/*
 * Carries a track piece to a target tile next to a given track tile and lays it there. OnStart
 * records the carried object and turns on hasAimBonus when the worker's state machine is inactive.
 * Execute ends if the carried item changes. It plans again whenever the track at trackTile moved
 * or the target tile can no longer take the piece. On arrival it places the piece linked to that
 * track, unless the neighbour at the track's end is fixed.
 */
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
using Wagons2;

namespace Presentation
{
    internal class LayTrackTask : AimingBehaviour
    {
        private RailCraftWagon craftWagon;

        private GridPoint2 targetTile;

        private GridPoint2 trackTile;

        private Vector3 lastTrackPosition;

        private TrackPiece track;

        private SceneObject carriedObject;

        /// <summary>
        /// The first argument is the tile of the existing track; the second is the tile to lay on.
        /// </summary>
        public LayTrackTask(GridPoint2 q, GridPoint2 r)
        {
            targetTile = r;
            trackTile = q;
            hasAimBonus = false;
        }

        public override void OnStart(Worker q, TrackMap r)
        {
            carriedObject = q.GetCarriedItem();
            if (!q.stateMachine.IsActive())
            {
                hasAimBonus = true;
            }
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }

            TrackMap world = q.Input;
            if (r.GetCarriedItem() != carriedObject || !(carriedObject is TrackPiece))
            {
                return null;
            }

            // Plans again when no track is cached, when the cached piece moved since the last
            // plan, or when the target tile stopped accepting the carried piece.
            if (track == null || lastTrackPosition != track.WorldPosition || !world.CanPlaceNode(targetTile, r.GetCarriedItem(), true, true, true))
            {
                track = world.GetTrackAt(trackTile);
                // No track at trackTile, or a track with no ConnectedRail, hands over to a
                // MoveToTask with no target tile.
                if (track == null || track.ConnectedRail == null)
                {
                    return new MoveToTask();
                }

                lastTrackPosition = track.WorldPosition;
                if (world.CanPlaceNode(targetTile, r.GetCarriedItem(), true, true, true))
                {
                    Vector3 vector3 = world.GetTileCenter(targetTile);
                    // A target centre rejected by IsNearCenter ends the task with null rather than
                    // a fallback.
                    if (!TrackMap.IsNearCenter(vector3, 0.9f))
                    {
                        return null;
                    }
                    LinkedList<Vector3> linkedList = FindPath(q, r, vector3, 1);
                    if (linkedList != null)
                    {
                        SetPath(linkedList, vector3);
                    }
                    else
                    {
                        return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoTrackLaydownAccess);
                    }
                }
                else
                {
                    return new MoveToTask();
                }
            }
            BehaviorResult<Worker> jl = TryAim(q, r);
            if (jl == null && !PathFailed)
            {
                Vector3 vector4 = world.GetTileCenter(targetTile);
                TrackPiece sor = world.GetTrackAt(trackTile);
                // Laying is skipped when the neighbour at the track's end exists and IsFixed.
                // Either way the task then returns null.
                TrackPiece sor2 = sor != null ? sor.NeighbourAtEnd(world) : null;
                if (sor != null)
                {
                    if (sor2 == null || !sor2.IsFixed)
                    {
                        r.PlaceItem(world, vector4, sor);
                    }
                }
                return null;
            }
            return jl;
        }
    }
}
