/*
 * Stacks IPositioned elements into a row or a column starting at an origin. It places each element
 * and records the total extent of the stack. Attach(Vector3) sets the origin and
 * Position()/SetPosition hold the extent, following the interface's naming. Each Add or
 * orientation change re-runs Arrange. Changing the origin or spacing does not, so Arrange must be
 * called by hand after those changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Callbacks;
using Entities;

namespace Profiles
{
	public class MenuBuilder : IPositioned
	{
		private List<IPositioned> elements = new List<IPositioned>();

		private Vector3 screenPosition = Vector3.Zero;
		private Vector3 screenSize = Vector3.Zero;

		/// <summary>
		/// The gap between neighbouring elements. Arrange leaves no gap after the last element.
		/// </summary>
		public float spacing = 1;

		private bool horizontal = false;

		///The position of the stack in screen space.
		public Vector3 Origin()
		{
			return screenPosition;
		}

		public void Attach(Vector3 position)
		{
			screenPosition = position;
		}

		///The total size of the stack
		public Vector3 Position()
		{
			return screenSize;
		}

		public void SetPosition(Vector3 size)
		{
			screenSize = size;
		}

		///If the stack is horizontal
		public bool IsHorizontal()
		{
			return horizontal;
		}

		public void IsHorizontal(bool value)
		{
			horizontal = value;
			this.Arrange();
		}

		public void Add(IPositioned element)
		{
			elements.Add(element);
			this.Arrange();
		}

		/// <summary>
		/// Forwards the mode to every element but does not re-arrange the stack.
		/// </summary>
		public void Attach(GameModeBase mode)
		{
			foreach (var element in elements)
			{
				element.Attach(mode);
			}
		}

		///Manually triggers the position and size recalculation on the stack
		public void Arrange()
		{
			float height = 0;
			float width = 0;
			if(horizontal)
			{
				for (int i = 0; i < elements.Count; i++)
				{
					IPositioned element = elements[i];
					// Rows grow to the right. For example, widths 2 and 3 with spacing 1 place the
					// elements at x 0 and 3, and the total width is 7 − 1 = 6.
					element.Attach(screenPosition + new Vector3(width, 0, 0));
					width += element.Position().X + spacing;
					height = Math.Max(height, element.Position().Y);
				}
				// The height is the tallest element. With no elements the width comes out as
				// −spacing, and the Z of the extent is never changed.
				screenSize.X = width - spacing;
				screenSize.Y = height;
			}
			else
			{
				for (int i = 0; i < elements.Count; i++)
				{
					IPositioned element = elements[i];
					// Columns grow downward: each element sits at the origin minus the heights
					// already stacked plus their gaps.
					element.Attach(screenPosition - new Vector3(0, height, 0));
					height += element.Position().Y + spacing;
					width = Math.Max(width, element.Position().X);
				}
				screenSize.X = width;
				screenSize.Y = height - spacing;
			}
		}
	}
}
