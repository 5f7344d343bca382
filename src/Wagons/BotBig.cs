/*
 * A large robot that always reports chasing and never idle, adds a light at its position, and
 * draws its model with flags taken from its own state until it is Removed.
 */
using Callbacks;
using Components;
using Contracts;
using Effects;
using Interop2;
using Layout;
using Scripting;
using Wagons2;

namespace Wagons
{
	public class BotBig : Robot, IRenderable, IUpdatable
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(healthChannel, stateChannel, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override bool IsIdle()
		{
			return false;
		}

		public override bool IsChasing()
		{
			return true;
		}

		public BotBig() : base(false)
		{
			renderState = ((SceneObject) this).GetPrimaryService().LoadModel("Bot_Big");
		}

		public void Draw(Blueprint blueprint, float scale)
		{
			// The light follows Position2, so it moves with the bot.
			blueprint.AddLight(Position2, 0f, 4f, scale);
		}

		public override void Remove(FrameContext frame)
		{
			if (!this.Removed)
			{
				// Each of IsSolid, IsMovable, Pinned and HasPendingOverride adds one flag; a
				// solid, pinned bot draws with Option8 | Option2.
				Permissions permissions = Permissions.None;
				if (this.IsSolid)
				{
					permissions |= Permissions.Option8;
				}
				if (this.IsMovable)
				{
					permissions |= Permissions.Option4;
				}
				if (this.Pinned)
				{
					permissions |= Permissions.Option2;
				}
				if (this.HasPendingOverride)
				{
					permissions |= Permissions.Option1;
				}
				renderState.Draw(TransformMatrix, frame.Input2, permissions);
			}
		}
	}
}
