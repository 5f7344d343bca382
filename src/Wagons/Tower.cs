/*
 * Tower attachable with the Tower_1 model and a 2 by 2 shape. Serialize pushes the motion senders
 * ahead of the base ones.
 */
using Callbacks;
using Gameplay;
using Microsoft.Xna.Framework;
using Profiles;

namespace Wagons
{
    public class Tower : AttachableItem
    {
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public Tower() : base("Tower_1", 0f, 0.5f, 0.5f, new Profiles.Shape(2f, 2f, 0f, 0f))
        {
            // Applies a zero thrust once during construction.
            Thrust(Vector3.Zero);
        }
    }
}
