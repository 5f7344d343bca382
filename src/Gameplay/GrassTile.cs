/*
 * A selectable physics body drawn with the "GrassBlock" asset. Serialize pushes its motion
 * channels, update queue, notifiers and slot into the buffer in one fixed order.
 */
using Callbacks;
using Game.Terrain;
using Profiles;
using Scripting;

namespace Gameplay
{
	internal class GrassTile : PhysicsBody
	{
		public override void Serialize(ref LqBuffer q)
		{
			// Values go into the buffer one after another, so reordering this list shifts every
			// later value.
			q.PushAll(this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, (Sender)this.Slot);
		}

		public GrassTile()
			: base(true, 0f, 0.5f, 0f, new Shape(1f, 1f, 0f, 0f), Priority.Medium, Switch.On)
		{
			this.renderState = this.GetPrimaryService().FindAsset("GrassBlock");
			this.Selectable = true;
		}
	}
}
