/*
 * Follows a given path to a creature and mounts it once the worker is close enough to where the
 * creature stood.
 */
using System.Collections.Generic;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class RideTask : AimingBehaviour
    {
        private Creature rideTarget;

        private Vector3 ridePosition;

        public RideTask(LinkedList<Vector3> q, Creature r) : base(q, r.WorldPosition)
        {
            ridePosition = r.WorldPosition;
            rideTarget = r;
            SetPath(q, ridePosition);
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            // Ends if the creature is no longer Selectable, the worker carries something, or the
            // creature has moved more than 2 units (squared 4) from its recorded position.
            if (!rideTarget.Selectable || r.GetCarriedItem() != null || (ridePosition - rideTarget.WorldPosition).LengthSquared() > 4f)
            {
                return null;
            }
            BehaviorResult<Worker> jl = TryAim(q, r);
            // Mounting tests the worker's distance to the recorded position, not to the creature's
            // current one. TryAim's result is ignored on the tick it mounts.
            if ((ridePosition - r.WorldPosition).LengthSquared() < 1.2f)
            {
                r.RideOn(rideTarget);
                return null;
            }
            return jl;
        }
    }
}
