/*
 * A terminal state node: Transition returns the node itself, so the machine stays idle.
 */
using Layout;
using Statistics;

namespace App.Contracts
{
	public class IdleState : NodeState<ComponentContainer>
	{
		public override NodeState<ComponentContainer> Transition(UpdateContext context, ComponentContainer container)
		{
			return this;
		}
	}
}
