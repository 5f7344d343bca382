/*
 * A wagon with one coupling slot: an empty slot takes the piece, parenting it here at a fixed
 * offset with this wagon's velocity, and an occupied slot forwards the request to the coupled
 * piece, so links extend down a chain. FindSelectableRoot walks the same chain.
 */
using Scripting;
using Components;
using Callbacks;
using Protocols;
using Presentation;
using Gameplay;
using Microsoft.Xna.Framework;
namespace Wagons2 {
	internal class CouplableWagon : WagonBase {
		private SceneObject coupled;

		private Vector3 coupleOffset = new Vector3 (0f, 0f, 0.6f);

		public override void Serialize(ref LqBuffer buffer) {
			buffer.PushAll (upgradeSync, slotSync, indexSync, burnSync, damageSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public override ItemKind GetKind() {
			return ItemKind.Box;
		}

		public CouplableWagon()
			: base("Wagon_1", 1.6f, 0.75f, Switch.On) {
		}

		public override SceneObject FindSelectable() {
			return coupled;
		}

		public override SceneObject FindSelectableRoot() {
			if (coupled != null) {
				SceneObject result = coupled.FindSelectableRoot ();
				// If the coupled piece is its own root, it is uncoupled before being returned, so
				// a second call returns null.
				if (result == coupled) {
					coupled = null;
				}
				return result;
			}
			return null;
		}

		public override bool TryLink(SceneObject piece, bool dryRun) {
			if (coupled == null) {
				// A dry run reports that the empty slot can take the piece without changing
				// anything.
				if (!dryRun) {
					coupled = piece;
					this.AttachToThis (piece);
				}
				return true;
			}
			return coupled.TryLink (piece, dryRun);
		}

		/// <summary>
		/// Unlike TryLink, this attaches without recording the piece as coupled.
		/// </summary>
		public override bool CanLinkTo(SceneObject piece) {
			if (coupled == null) {
				this.AttachToThis (piece);
				return true;
			}
			return coupled.CanLinkTo (piece);
		}

		private void AttachToThis(SceneObject piece) {
			((SceneNode)piece).Parent = this;
			((SceneNode)piece).Position2 = coupleOffset;
			piece.SetVelocity (this.Velocity ());
		}
	}
}
