/*
 * A state machine over itself that adds a GridView patch when built and returns ActiveState as its
 * initial node and IdleState as its final node.
 */
using Layout;
using Rendering;

namespace App.Contracts
{
	public class ComponentContainer : StateBase<ComponentContainer>
	{
		private ControlBase control;

		public ComponentContainer()
		{
			GetPatches().Add(new GridView());
		}

		public override NodeState<ComponentContainer> InitialNode()
		{
			return base.GetNode<ActiveState>();
		}

		public override NodeState<ComponentContainer> FinalNode()
		{
			return base.GetNode<IdleState>();
		}
	}
}
