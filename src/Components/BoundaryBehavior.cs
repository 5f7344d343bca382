/*
 * Keeps an owner scene object running only while it stays on one side of the view. Owners parented
 * to a Worker always continue; otherwise the owner's world X is compared with either the view's
 * minimum or its maximum edge.
 */
using Statistics;
using Callbacks;
using Profiles;
using Effects;
using Microsoft.Xna.Framework.Graphics;
using Gameplay;

namespace Components
{
	public class BoundaryBehavior : ActorBehavior
	{
		private bool checkLeftEdge;

		public BoundaryBehavior()
			: this((SceneObject)null, true)
		{
		}

		public BoundaryBehavior(SceneObject owner, bool checkLeftEdge = true)
			: base(owner)
		{
			this.checkLeftEdge = checkLeftEdge;
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(link, Slot);
		}

		public override bool ShouldContinue(UpdateContext context)
		{
			if (Owner().Parent is Worker)
			{
				return true;
			}
			// When checkLeftEdge is true the owner stops once it falls left of the view minimum;
			// when false it stops once it passes right of the view maximum.
			if (checkLeftEdge)
			{
				return Owner().WorldPosition.X >= (float)context.Input.GetViewMin();
			}
			return Owner().WorldPosition.X <= (float)context.Input.GetViewMax();
		}
	}
}
