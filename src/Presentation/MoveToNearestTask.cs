/*
 * Walks the worker toward the first unit whose state machine is inactive. It uses a direct
 * one-point path when both are on the same side of the terrain height, and a radius-limited
 * pathfinder search otherwise.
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
    internal class MoveToNearestTask : AimingBehaviour
    {
        private Worker target;

        public MoveToNearestTask()
        {
            ArrivalRadius = 1.5f;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            if (!HasPath() || target.Removed)
            {
                target = q.Input.GetUnits().FirstOrDefault((Worker q2) => !q2.stateMachine.IsActive());
                if (target == null)
                {
                    return null;
                }
                Vector3 dCV = target.WorldPosition;
                // The target's Y is clamped between -1 and the terrain height at its X. The path
                // is direct when both positions are below 0, or both are at or above that height.
                // Example: with height 5, a target Y of 8 clamps to 5, and a worker at Y 6 also
                // counts as above, so the path is just the target's position.
                int num = q.Input.GetHeightAtX(dCV.X);
                dCV.Y = System.Math.Max(System.Math.Min(dCV.Y, num), -1f);
                Vector3 dCV2 = r.WorldPosition;
                if ((dCV.Y < 0f && dCV2.Y < 0f) || (dCV.Y >= num && dCV2.Y >= num))
                {
                    LinkedList<Vector3> linkedList = new LinkedList<Vector3>();
                    linkedList.AddFirst(target.WorldPosition);
                    SetPath(linkedList);
                }
                else
                {
                    // The search aims at the clamped position, but SetPath receives the target's
                    // real position.
                    LinkedList<Vector3> linkedList2 = q.Input.Pathfinder.FindPathWithinRadius(r, r.WorldPosition, dCV, null, 2.5f, 35f, true);
                    if (linkedList2 != null)
                    {
                        SetPath(linkedList2, target.WorldPosition);
                    }
                    else
                    {
                        return null;
                    }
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
