/*
 * Editable line owned by PingController and created switched off. Serialize pushes both senders
 * and Slot. Apply drops points whose object has become special and destroys the draft once one
 * point or none is left. NodeCount hides the base count with a method that trims trailing points
 * lying within about 0.81 units (squared 0.65) of their predecessor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Layout;
using Scripting;
using Statistics;

namespace Game.Terrain
{
	public class PingDraft : PingLine, IMovement, Scripting.IUpdatable
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.PrimaryEffect, this.SecondaryEffect, this.Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public PingDraft() : base(Switch.Off)
		{
		}

		public PingDraft(PingLine source) : base(source, Switch.Off)
		{
		}

		public void Apply(UpdateContext context)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				SceneObject node = this.Nodes[i];
				if (node != null && this.IsSpecialNode(node))
				{
					list.Add(i);
				}
			}
			if (list.Count > 0)
			{
				// Removal runs from the highest index down, so earlier indexes stay valid.
				for (int j = list.Count - 1; j >= 0; j--)
				{
					this.Positions.RemoveAt(list[j]);
					this.Nodes.RemoveAt(list[j]);
				}
				if (this.Nodes.Count <= 1)
				{
					this.Destroy(false);
				}
			}
		}

		public void NodeCount()
		{
			while (this.Nodes.Count > 1)
			{
				int index = this.Nodes.Count - 1;
				Vector3 a = this.GetNodePosition(index);
				Vector3 b = this.GetNodePosition(index - 1);
				if ((a - b).LengthSquared() >= 0.65f)
				{
					break;
				}
				this.Positions.RemoveAt(index);
				this.Nodes.RemoveAt(index);
			}
		}
	}
}
