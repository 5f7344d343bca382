/*
 * Walks the worker toward the first unit whose state machine is inactive and stops within 2.5 of
 * it. Execute runs only while ZoomLevel is not 0.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class MoveToNearestEntityTask : AimingBehaviour
    {
        private Worker target;

        public MoveToNearestEntityTask()
        {
            ArrivalRadius = 1.5f;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel == 0)
            {
                return null;
            }
            // A new target is chosen only when there is no path or the current target was removed.
            // On the first tick HasPath is false, so target.Removed is never read while target is
            // null. Finding no unit, or no path to it, ends the task.
            if (!HasPath() || target.Removed)
            {
                target = q.Input.GetUnits().FirstOrDefault((Worker q2) => !q2.stateMachine.IsActive());
                if (target == null)
                {
                    return null;
                }
                LinkedList<Vector3> linkedList = q.Input.Pathfinder.FindPathByDistance(r, r.WorldPosition, target.WorldPosition, null, 2.5f);
                if (linkedList != null)
                {
                    SetPath(linkedList);
                }
                else
                {
                    return null;
                }
            }
            BehaviorResult<Worker> jl = base.Execute(q, r);
            if (jl == null)
            {
                return null;
            }
            return jl;
        }
    }


}
