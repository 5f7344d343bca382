/*
 * Preview wagon that displays the model of another wagon kind. SetKind stores the kind, which
 * GetKind then returns. It borrows the RenderState of a newly built wagon of that kind, and clears
 * it for plain or unlisted kinds. The wagon is built switched off, and Remove reaches the base
 * only while an override is pending. Without a pending override, Attach parks the wagon at x =
 * -100 whenever it sits at a positive x.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Gameplay;
using Interop2;
using Protocols;
using Scripting;
using Statistics;
using Wagons2;

namespace Wagons
{
	internal class ModelSwitchWagon : WagonBase
	{
		public ModelSwitchWagon()
			: base("Wagon_1", 1.6f, 0.75f, Switch.Off)
		{
		}

		/// <summary>
		/// Shows the model of the given wagon kind.
		/// </summary>
		public void SetKind(ItemKind kind)
		{
			this.kind = kind;
			switch (kind)
			{
				case ItemKind.Crafting:
					renderState = new RailCraftWagon().RenderState;
					break;

				case ItemKind.Dynamite:
					renderState = new DynamiteWagon2().RenderState;
					break;

				case ItemKind.Tank:
					renderState = new TankWagon().RenderState;
					break;

				case ItemKind.Ghost:
					renderState = new GhostWagon().RenderState;
					break;

				case ItemKind.Supercharger:
					renderState = new SuperchargerWagon().RenderState;
					break;

				case ItemKind.Seed:
					renderState = new SeedWagon().RenderState;
					break;

				case ItemKind.Wagon:
				default:
					renderState = null;
					break;
			}
		}

		/// <summary>
		/// The kind whose model the preview shows.
		/// </summary>
		public override ItemKind GetKind()
		{
			return kind;
		}

		private ItemKind kind;

		public override void Remove(FrameContext state)
		{
			if (HasPendingOverride)
				base.Remove(state);
		}

		public override void Attach(UpdateContext state)
		{
			base.Attach(state);

			if (!HasPendingOverride && WorldPosition.X > 0f)
			{
				Position2 = new Vector3(-100f, 0f, 0f);
			}
		}
	}
}
