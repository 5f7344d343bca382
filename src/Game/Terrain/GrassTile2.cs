/*
 * Grass decoration whose model depends on its terrain layer, and which passes linking and
 * selection queries on to the object GetParent returns. It handles a link itself only when that
 * object is null or hidden. ApplyTerrain picks the model name by layer, loads it and marks its
 * mesh static. Record and CanRecord share one flag. Stop stacks the children along Z.
 */
using Microsoft.Xna.Framework;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Game.Terrain
{
	public class GrassTile2 : Components.SceneObject, Statistics.IStatisticsSource, Statistics.IAffected, Statistics.IStatisticsRecorder
	{
		/// <summary>
		/// The argument is ignored; the answer is only the flag last set by Record.
		/// </summary>
		public bool CanRecord(Components.SceneObject q) {
			return this.attached;
		}

		public void Record(Components.SceneObject q) {
			// The flag is true for any non-null argument and false for null; the argument itself
			// is not kept.
			this.attached = (q != null);
		}

		/// <summary>
		/// The parameterless form uses layer Option3.
		/// </summary>
		public GrassTile2()
			: this(Contracts.Kind.Option3) {
		}

		public GrassTile2(Contracts.Kind q)
			: base(false, Callbacks.Priority.High, Scripting.Switch.On) {
			this.SetLayer(q);
		}

		public override void Serialize(ref Callbacks.LqBuffer q) {
			// The same notifiers, in the same order, are pushed by the other terrain classes here.
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, Slot);
		}

		protected override void ApplyTerrain() {
			base.ApplyTerrain();
			string text = string.Empty;
			switch (this.GetLayer()) {
				case Contracts.Kind.Option3: {
					text = "Grass_winter_1";
					break;
				}
				case Contracts.Kind.Option5: {
					// PickRandom picks one of the two names; its result is cast back to string.
					text = (string)this.GetPrimaryService().PickRandom(new string[] {
						"Grass_space_1",
						"Grass_space_2"
					});
					break;
				}
				case Contracts.Kind.Option7: {
					text = "Grass_mars";
					break;
				}
				default: {
					// Any other layer uses the plain grass model, loaded right after the switch.
					text = "Grass_1";
					break;
				}
			}
			this.renderState = this.GetPrimaryService().LoadModel(text);
			// A loaded model may have no mesh, so IsStatic is set only when one exists.
			if (this.renderState.GetMesh() != null) {
				this.renderState.GetMesh().IsStatic = true;
			}
		}

		public Components.SceneObject GetParent() {
			// This searches this object's children through FindChild rather than reading Parent.
			// Every link and selection method below delegates to whatever it returns.
			return base.FindChild<Components.SceneObject>();
		}

		public override bool TryLink(Components.SceneObject q, bool r) {
			Components.SceneObject parent = this.GetParent();
			// With no visible target to forward to, the tile acts as the link target itself.
			if (parent == null || parent.Hidden) {
				if (q != null) {
					// When r is true this is only a check: nothing is moved or reparented, but the
					// answer is still true.
					if (!r) {
						// Hosts are dropped onto the tile's X and Y at height 0 and detached. Any
						// other object becomes a child of the tile.
						if (q is Protocols.IChildHost) {
							q.Position2 = new Vector3(this.WorldPosition.X, this.WorldPosition.Y, 0f);
							q.Parent = null;
						} else {
							Components.SceneObject child = q;
							if (child != null) {
								child.Parent = this;
							}
						}
					}
					return true;
				}
				// A null q with nothing to forward to is refused.
				return false;
			}
			return parent.TryLink(q, r);
		}

		public override Components.SceneObject FindSelectableRoot() {
			Components.SceneObject parent = this.GetParent();
			if (parent != null) {
				return parent.FindSelectableRoot();
			}
			return null;
		}

		public override Components.SceneObject FindSelectable() {
			if (this.GetParent() == null) {
				return null;
			}
			return this.GetParent().FindSelectable();
		}

		public override Components.SceneObject ResolveLink(Components.SceneObject q, bool r) {
			Components.SceneObject parent = this.GetParent();
			if (parent != null) {
				Components.SceneObject result = parent.ResolveLink(q, r);
				// When the forwarded call resolves to that object itself, and this is not a check,
				// q is hung under this tile instead.
				if (result == parent && !r && q != null) {
					q.Parent = this;
				}
				return result;
			}
			return null;
		}

		public override bool CanLinkTo(Components.SceneObject q) {
			Components.SceneObject parent = this.GetParent();
			if (parent == null || parent.Hidden) {
				// This moves q to the tile's world position as a side effect and always accepts. q
				// must not be null here.
				q.Position2 = this.WorldPosition;
				return true;
			}
			return parent.CanLinkTo(q);
		}

		public override void Stop() {
			base.Stop();
			float num = 0f;
			// Children are stacked upward by their scales. For example, scales 1 and 0.5 put the
			// first at Z 0, the second at Z 1, and a third would go at Z 1.5.
			foreach (Components.SceneObject current in this.Children) {
				current.Position2 = new Vector3(0f, 0f, num);
				num += current.CurrentScale;
			}
		}

		private bool attached;
	}
}
