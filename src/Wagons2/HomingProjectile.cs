/*
 * A projectile that turns toward its target by at most 0.0225 rad per update and accelerates from
 * rest. The constructor aims the heading straight at the target. Apply steers toward a point 0.5
 * above the target unless it is a dead worker, and Move ramps currentSpeed up to Speed. Lifetime
 * is 10 s instead of the base 5.
 */
using Microsoft.Xna.Framework;
using System;

namespace Wagons2
{
    public class HomingProjectile : Gameplay.ThrownItem
    {
        private float currentSpeed;
        protected Vector3 PreviousDirection;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        protected override float TurnRate()
        {
            return 0.0225f;
        }

        protected float Acceleration()
        {
            return 4f;
        }

        protected override float Lifetime()
        {
            return 10f;
        }

        public HomingProjectile(Vector3 start, float speed, Components.SceneObject target)
            : base(start, speed, target)
        {
            if (target != null)
            {
                DriftVector = target.WorldPosition - start;
                DriftVector.Normalize();
                PreviousDirection = DriftVector;
            }
        }

        public override void Apply(Statistics.UpdateContext context)
        {
            bool? ownerDead = (Owner as Gameplay.Worker)?.IsDead();

            if (Owner != null && !ownerDead.GetValueOrDefault(false))
            {
                Drift(Owner.WorldPosition + new Vector3(0f, 0f, 0.5f));
            }

            // Recorded after steering, so it equals the heading used for this update's move.
            PreviousDirection = DriftVector;

            base.Apply(context);
        }

        protected override void Move(Statistics.UpdateContext context)
        {
            var elapsed = (float)context.Time.ElapsedGameTime.TotalSeconds;

            // Speed grows by 4 per second and is capped at Speed; Speed 6, for example, is reached
            // after 1.5 s.
            currentSpeed += Acceleration() * elapsed;

            if (currentSpeed > Speed)
            {
                currentSpeed = Speed;
            }

            Velocity(DriftVector * currentSpeed);
            Position2 = Position2 + Velocity2() * elapsed;
            InvalidateMatrix();
        }
    }
}
