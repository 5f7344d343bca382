/*
 * Portal wagon built on the PortalWagon_1 model; its update only defers to the base.
 */
using Gameplay;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons
{
	public class PortalWagon : WagonBase
	{
		public override ItemKind GetKind()
		{
			return ItemKind.Portal;
		}

		public PortalWagon()
			: base("PortalWagon_1", 1.6f, 0.75f, Switch.On)
		{
		}

		public override void Attach(UpdateContext state)
		{
			base.Attach(state);
		}
	}
}
