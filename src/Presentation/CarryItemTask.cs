/*
 * Walks a worker to a wagon while it carries a Breakable item, then keeps it acting there each
 * tick. The constructor records the item and the wagon. Execute first checks that the item is
 * still a Breakable the wagon can interact with. It then paths to within 1.75 of the wagon, plans
 * again whenever the wagon has moved, and lets TryAim steer the worker until it arrives.
 */
using System.Collections.Generic;
using Components;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class CarryItemTask : AimingBehaviour
    {
        private WagonBase wagon;

        private Vector3 lastWagonPosition;

        private SceneObject item;

        /// <summary>
        /// Compared with the squared distance the wagon has moved since the last plan, so with 1
        /// the path is rebuilt once the wagon has moved more than 1 unit.
        /// </summary>
        private float repathDistance = 1f;

        public CarryItemTask(SceneObject q, WagonBase r)
        {
            item = q;
            wagon = r;
            ArrivalRadius = 0.85f;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            if (!(item is Breakable) || !wagon.CanInteractWith(r, item))
            {
                return FallbackFactory(GameEngine.DynamicObjects.Behaviors.ErrorReason.LostCarriedItem);
            }

            if (!HasPath() || (lastWagonPosition - wagon.WorldPosition).LengthSquared() > this.repathDistance)
            {
                LinkedList<Vector3> linkedList = FindPath(q, r, wagon.WorldPosition, 1.75f);
                lastWagonPosition = wagon.WorldPosition;
                if (linkedList != null)
                {
                    SetPath(linkedList, wagon.WorldPosition);
                }
                else
                {
                    // When no route exists the task returns null with no fallback, unlike the
                    // lost-item case above.
                    return null;
                }
            }

            BehaviorResult<Worker> jl = TryAim(q, r);
            if (jl == null)
            {
                r.UpdateSurfaceAction(q);
                // Ends once the item is no longer filled; until then it keeps acting each tick.
                if (!(item as Breakable).IsFilled())
                {
                    return null;
                }
                return this;
            }
            return jl;
        }

        public override void OnEnd(Worker q, TrackMap r)
        {
            base.OnEnd(q, r);
            q.ResetMotion();
        }
    }
}
