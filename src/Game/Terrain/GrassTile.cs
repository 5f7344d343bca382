/*
 * A grass terrain tile that loads a grass model and hands linking and selection on to the first
 * SceneObject child that GetParent finds, so nodes dropped on it stack onto whatever already
 * occupies it. TryLink, ResolveLink and CanLinkTo refuse TrackPiece nodes. When there is no
 * visible child, TryLink and CanLinkTo accept the node themselves; otherwise all three defer to
 * that child. Stop restacks all children by their heights.
 */
using Callbacks;
using Components;
using Interop2;
using Microsoft.Xna.Framework;
using Presentation;
using Scripting;
using Statistics;

namespace Game.Terrain
{
	internal class GrassTile : SceneObject, IStatisticsSource, IAffected
	{
		public GrassTile() : base(false, Priority.High, Switch.On)
		{
			this.renderState = this.GetPrimaryService().LoadModel("Grass_winter_1");
		}

		public override void Remove(FrameContext frame)
		{
		}

		public override void Add(FrameContext frame)
		{
		}

		public SceneObject GetParent()
		{
			// Returns the first SceneObject child, or null; every linking and selection method
			// below treats it as the tile's occupant.
			return base.FindChild<SceneObject>();
		}

		/// <summary>
		/// With preview true, only the answer is computed; with preview false, the node becomes a
		/// child of this tile. A hidden child counts as no child.
		/// </summary>
		public override bool TryLink(SceneObject node, bool preview)
		{
			SceneObject child = this.GetParent();
			if (node is TrackPiece)
			{
				return false;
			}
			if (child == null || child.Hidden)
			{
				if (!preview)
				{
					child = node;
					if (child != null)
					{
						((SceneNode)child).Parent = this;
					}
				}
				return true;
			}
			return child.TryLink(node, preview);
		}

		public override SceneObject FindSelectableRoot()
		{
			SceneObject child = this.GetParent();
			SceneObject result;
			if (child != null)
			{
				result = child.FindSelectableRoot();
			}
			else
			{
				result = null;
			}
			return result;
		}

		public override SceneObject FindSelectable()
		{
			if (this.GetParent() == null)
			{
				return null;
			}
			return this.GetParent().FindSelectable();
		}

		public override SceneObject ResolveLink(SceneObject node, bool preview)
		{
			if (node is TrackPiece)
			{
				return null;
			}
			SceneObject child = this.GetParent();
			if (child != null)
			{
				SceneObject resolved = child.ResolveLink(node, preview);
				// The node is reparented here only when the child resolved to itself; any deeper
				// result keeps its own parent.
				if (resolved == child && !preview && node != null)
				{
					((SceneNode)node).Parent = this;
				}
				return resolved;
			}
			return null;
		}

		public override bool CanLinkTo(SceneObject node)
		{
			if (node is TrackPiece)
			{
				return false;
			}
			SceneObject child = this.GetParent();
			// When the tile is free, the node is moved to this tile's world position, even though
			// this is only a check.
			if (child == null || child.Hidden)
			{
				((SceneNode)node).Position2 = this.WorldPosition;
				return true;
			}
			return child.CanLinkTo(node);
		}

		public override void Stop()
		{
			base.Stop();
			float offset = 0f;
			// Children are stacked along z by height: with heights 1 and 0.5, the first sits at 0
			// and the second at 1.
			foreach (SceneObject child in this.Children)
			{
				((SceneNode)child).Position2 = new Vector3(0f, 0f, offset);
				offset += child.RenderState.GetHeight();
			}
		}
	}
}
