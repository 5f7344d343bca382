/*
 * A projectile with no turn limit whose heading is reset to a fixed launch vector every update.
 * The constructor tilts that vector's Z so the item heads to the target's height, or sinks gently
 * when the target is a dead worker.
 */
using Microsoft.Xna.Framework;

namespace Wagons2
{
    public class FallingItem : Gameplay.ThrownItem
    {
        private Vector3 launchVelocity;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        protected override float TurnRate()
        {
            return 0;
        }

        public FallingItem(Vector3 start, float speed, Vector3 velocity, Components.SceneObject target)
            : base(start, speed, target)
        {
            launchVelocity = velocity;

            if (target != null)
            {
                var startFlat = new Vector2(StartPosition.X, StartPosition.Y);
                var targetFlat = new Vector2(target.WorldPosition.X, target.WorldPosition.Y);

                // Owner is the same object as target, handed on through the base constructor.
                if ((Owner as Gameplay.Worker)?.IsDead() != true)
                {
                    // ratio scales the height difference by speed over flat distance. With
                    // StartPosition.Z 2, target Z 0, |velocity| 3 and flat distance 6, Z becomes
                    // (0 - 2 + 0.5) * 0.5 = -0.75.
                    var ratio = velocity.Length() / (targetFlat - startFlat).Length();

                    launchVelocity = velocity;
                    launchVelocity.Z = (Owner.WorldPosition.Z - StartPosition.Z + 0.5f) * ratio;

                    return;
                }

                launchVelocity = velocity;
                launchVelocity.Z = -0.3f;
            }
        }

        public override void Apply(Statistics.UpdateContext context)
        {
            // Thrust normalizes the heading, so only the direction of launchVelocity matters;
            // travel speed comes from Speed.
            Thrust(launchVelocity);

            base.Apply(context);
        }
    }
}
