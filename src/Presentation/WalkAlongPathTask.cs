/*
 * Walks a given path to a scene object and interacts with it at the position recorded when the
 * task was built.
 */
using System.Collections.Generic;
using Components;
using Gameplay;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Statistics;

namespace Presentation
{
    internal class WalkAlongPathTask : AimingBehaviour
    {
        private SceneObject target;

        private Vector3 targetPosition;

        public WalkAlongPathTask(LinkedList<Vector3> q, SceneObject r) : base(q, r.WorldPosition)
        {
            targetPosition = r.WorldPosition;
            target = r;
        }

        public override BehaviorResult<Worker> Execute(UpdateContext q, Worker r)
        {
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 0)
            {
                return null;
            }
            // Ends if the object stops being Selectable, or if the node at the recorded position
            // is no longer that object.
            if (!target.Selectable || q.Input.GetNodeAt(targetPosition, false) != target)
            {
                return null;
            }
            BehaviorResult<Worker> jl = TryAim(q, r);
            if (jl == null && !PathFailed)
            {
                // After interacting, the task returns itself rather than ending.
                r.InteractAt(q.Input, targetPosition);
                return this;
            }
            return jl;
        }
    }
}
