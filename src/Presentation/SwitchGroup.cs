/*
 * A container that holds several children but shows one. SelectIndex picks the current child and
 * copies its padding, margin, spacing, size and colors onto the group. Measure measures every
 * child, can arrange them all to the largest size, and returns the current child's size; update,
 * draw and navigation go only to the current child. The label exposes the current index as text,
 * and a child can be replaced by reference or by FormId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.ObjectModel;
using Callbacks;
using Contracts;
using Effects;
using Profiles;
using Protocols;
using Statistics;

namespace Presentation
{
	internal class SwitchGroup : ContainerBase
	{
		private LayoutElement current;

		public bool SwitchEnableSizeMatch;

		public bool InvalidateOnSet;

		public LayoutElement GetHorizontalSpace()
		{
			return current;
		}

		static SwitchGroup()
		{
			// Registered so UI markup can set both flags.
			UiParser.RegisterProperty("SwitchEnableSizeMatch", (q, r) => (q as SwitchGroup).SwitchEnableSizeMatch = (bool)r, UiParser.PropertyType.Bool);
			UiParser.RegisterProperty("InvalidateOnSet", (q, r) => (q as SwitchGroup).InvalidateOnSet = (bool)r, UiParser.PropertyType.Bool);
		}

		public List<LayoutElement> Elements = new List<LayoutElement>();

		private LayoutElement emptyPlaceholder;

		public SwitchGroup()
			: base()
		{
			// The read-only view wraps the Elements list, so later additions show through it.
			elements = new ReadOnlyCollection<LayoutElement>(Elements);
			// With no children yet, this selects the empty placeholder.
			SelectIndex(0);
		}

		public SwitchGroup(params LayoutElement[] elements)
			: this()
		{
			Elements.AddRange(elements);
			SelectIndex(0);
		}

		public override Vector2 Measure(LayoutElement.LayoutContext q)
		{
            Vector2 result = Vector2.Zero;
			foreach (var item in Elements)
			{
				// Each child takes the group's parent and owner node while it is measured, not the
				// group itself.
				item.Parent = Parent;
				item.OwnerNode = OwnerNode;
				Vector2 vector = item.EnsureMeasured(q);
				result.X = Math.Max(result.X, item.GetHorizontalSpace());
				result.Y = Math.Max(result.Y, item.GetVerticalSpace());
			}
			// With size matching on, every child is arranged to the largest width and height, and
			// the group then copies the current child's values again.
			if (SwitchEnableSizeMatch)
			{
				foreach (var item2 in Elements)
				{
					item2.ArrangeHorizontal(result.X);
					item2.ArrangeVertical(result.Y);
				}
				Padding = current.Padding;
				Margin = current.Margin;
				Spacing = current.Spacing;
				ArrangedSize = current.ArrangedSize;
			}
			return current.EnsureMeasured(q);
		}

		public override void Reset()
		{
			base.Reset();
			foreach (var item in Elements)
			{
				item.Reset();
			}
		}

		public void SelectIndex(int q)
		{
			if (Elements.Count == 0)
			{
				// The placeholder is created once and reused while the list is empty.
				if (emptyPlaceholder == null)
				{
					emptyPlaceholder = new StackPanel();
				}
				current = emptyPlaceholder;
			}
			else if (q >= Elements.Count)
			{
				// Out-of-range indexes are clamped: past the end selects the last child, and a
				// negative index selects the first.
				current = Elements.LastOrDefault<LayoutElement>();
			}
			else if (q < 0)
			{
				current = Elements.FirstOrDefault<LayoutElement>();
			}
			else
			{
				current = Elements[q];
			}
			Padding = current.Padding;
			Margin = current.Margin;
			Spacing = current.Spacing;
			ArrangedSize = current.ArrangedSize;
			EnabledColor = current.EnabledColor;
			Color = current.Color;
			// Resets the parent so it lays out again around the newly selected child.
			if (InvalidateOnSet)
			{
				var parent = Parent;
				if (parent != null)
				{
					parent.Reset();
				}
			}
		}

        public override bool TryNavigate()
		{
			return current.TryNavigate();
		}

		public override void ArrangeVertical(float q)
		{
			foreach (var item in Elements)
			{
				item.ArrangeVertical(q);
			}
			Spacing = current.Spacing;
		}

		public override void SetLabel(string q)
		{
			// Non-numeric text and indexes outside 0 to Count-1 are ignored here, unlike the
			// clamping in SelectIndex.
			if (int.TryParse(q, out int q2) && q2 >= 0 && q2 < Elements.Count)
			{
                SelectIndex(q2);
			}
		}

		public override string GetLabel()
		{
			if (current != null)
			{
				// The placeholder is not in Elements, so while it is current this also reports -1.
				return Elements.IndexOf(current).ToString();
			}
			return "-1";
		}

		public override bool ArrangeHorizontal(float q)
		{
			bool result = false;
			foreach (var item in Elements)
			{
				// Returns true if any child reported true.
				result |= item.ArrangeHorizontal(q);
			}
			Spacing = current.Spacing;
			return result;
		}

		public override bool Update(GameTime q, Controller r)

		{

			base.Update(q, r);

			if (current == null)

			{

				SelectIndex(0);

			}

			// If the current child has lost its arrangement, the group resets so layout runs
			// again.
			if (!current.IsArranged)

			{

				base.Reset();

			}

			return current?.Update(q, r) ?? false;

		}

		public override void Draw(OverlayRenderer q, GameTime r, Vector2 s, float t)

		{

			current?.Draw(q, r, s, t);

		}

		public override void AddChild(LayoutElement q)
		{
			q.Parent = this;
			Elements.Add(q);
			// The first child added replaces the placeholder as the current child.
			if (Elements.Count == 1)
			{
				SelectIndex(0);
			}
		}

		public override bool ReplaceChild(LayoutElement q, LayoutElement r)
		{
			int num = Elements.IndexOf(q);
			// Falls back to matching FormId when the exact instance is not in the list.
			if (num < 0 && q.FormId != null)
			{
				for (int i = 0; i < Elements.Count; i++)
				{
					if (Elements[i].FormId == q.FormId)
					{
						num = i;
						break;
					}
				}
			}
			// The new child is reparented even when no match is found and false is returned.
			r.Parent = this;
			if (num >= 0)
			{
				lock (this)
				{
					// Reselects only when the replaced child was current, which keeps the group's
					// copied layout values in step with what is shown.
					bool selected = current == Elements[num];
					Elements[num] = r;
					if (selected)
					{
						SelectIndex(num);
					}
					Reset();
				}
				return true;
			}
			return false;
		}
	}
}
