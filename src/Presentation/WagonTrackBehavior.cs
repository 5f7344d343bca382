/*
 * Walks a worker to a wagon for as long as the wagon's TryRelease call succeeds, replanning when
 * the wagon moves more than 0.25 units (0.0625 squared). On arrival, if the release still
 * succeeds, the worker dashes and the behaviour keeps running; otherwise it ends. A missing path
 * falls back with NoWagonAccess.
 */
using Microsoft.Xna.Framework;

using Gameplay;
using Scripting;
using Statistics;

namespace Presentation
{
    public class WagonTrackBehavior : AimingBehaviour
    {
        Vector3 lastTarget;
        WagonBase item;

        public WagonTrackBehavior(WagonBase item)
        {
            this.item = item;
            this.lastTarget = item.WorldPosition;
        }


        public override BehaviorResult<Worker> Execute(UpdateContext context, Worker worker)
        {
            // If TryRelease returns false, the behaviour ends before any path work.
            if (!this.item.TryRelease(true, false, worker))
                return null;

            if (!this.HasPath() || (this.lastTarget - this.item.WorldPosition).LengthSquared() > 0.0625F)
            {
                var path = FindPath(context, worker, this.item.WorldPosition, 1);
                // The wagon's position is recorded on each replan, so the next move is measured
                // from here.
                this.lastTarget = this.item.WorldPosition;
                if (path != null)
                    this.SetPath(path, this.item.WorldPosition);
                else
                    return this.FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.NoWagonAccess);
            }
            var result = base.Execute(context, worker);

            if (result == null)
            {
                // Arrived: if release still succeeds the worker dashes and the behaviour keeps
                // running; otherwise it ends.
                if (this.item.TryRelease(true, false, worker))
                {
                    worker.TryDash();
                    return this;
                }
                return null;
            }
            return result;
        }
    }
}
