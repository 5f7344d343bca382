/*
 * Pillars attachable whose model depends on its layer and which turns a half turn on each rotation
 * change. Serialize pushes the motion senders ahead of the base ones.
 */
using Callbacks;
using Components;
using Contracts;
using Gameplay;
using Profiles;
using Statistics;

namespace Wagons2
{
    public class Pillars : AttachableItem, IT
    {
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        protected override void OnRotationChanged()
        {
            // Added to the current angle, so two changes bring the pillars back to their first
            // direction.
            rotation.Z += (float)System.Math.PI;
        }

        public Pillars() : base(("Pillars_2"), 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }

        protected override void OnInitialize()
        {
            string text = string.Empty;

            // Option2, 4 and 5 load Pillars_1; Option1, 3 and any other layer load Pillars_2.
            switch (((SceneObject)this).GetLayer())
            {
                case Kind.Option1:
                case Kind.Option3:
                default:
                    text = "Pillars_2";
                    break;
                case Kind.Option2:
                case Kind.Option4:
                case Kind.Option5:
                    text = "Pillars_1";
                    break;
            }

            renderState = ((SceneObject)this).GetPrimaryService().LoadModel(text);
        }
    }
}
