/*
 * A static physics body with a 1-by-1 shape that shows the "Tunnel" model and serializes its
 * motion channels along with the scene notifiers.
 */
using Microsoft.Xna.Framework;

namespace Gameplay
{
    internal class Tunnel : global::Game.Terrain.PhysicsBody
    {
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, base.Slot);
        }

        public override bool IsStatic2()
        {
            return true;
        }

        public Tunnel() : base(false, 0f, 0.3f, 0.1f, new Profiles.Shape(1f, 1f, 0f, 0f), Callbacks.Priority.Low, Scripting.Switch.On)
        {
            renderState = Protocols.GameContext.GetCurrent().GetScreenManager().LoadModel("Tunnel");
        }
    }
}
