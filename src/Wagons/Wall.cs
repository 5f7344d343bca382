/*
 * Wall attachable with the Wall_1 model that turns a quarter turn each time its rotation changes.
 */
using Callbacks;
using Gameplay;
using Profiles;

namespace Wagons
{
    public class Wall : AttachableItem
    {
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        protected override void OnRotationChanged()
        {
            // Added to the current angle, so four changes make a full 2π turn.
            rotation.Z += (float)System.Math.PI / 2f;
        }

        public Wall() : base("Wall_1", 0f, 0.5f, 0.5f, new Profiles.Shape(1f, 1f, 0f, 0f))
        {
        }
    }
}
