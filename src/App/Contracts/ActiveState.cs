/*
 * A state node that does nothing on entry or exit and, on every update, hands the container over
 * to its IdleState node.
 */
using Layout;
using Statistics;

namespace App.Contracts
{
	public class ActiveState : NodeState<ComponentContainer>
	{
		public override void OnEnter(ComponentContainer container)
		{
		}

		public override void OnExit(ComponentContainer container)
		{
		}

		public override NodeState<ComponentContainer> Transition(UpdateContext context, ComponentContainer container)
		{
			return container.GetNode<IdleState>();
		}
	}
}
