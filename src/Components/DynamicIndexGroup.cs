/*
 * Shows one child at a time, chosen by polling the supplied index function. Measure always
 * re-reads and applies the index, while Update reselects only when the value differs from the last
 * one read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Callbacks;
using Presentation;
using Statistics;

namespace Components
{
	internal class DynamicIndexGroup : SwitchGroup
	{
		private Func<int> indexSource;

		private int currentIndex;

		public DynamicIndexGroup(Func<int> q)
		{
			indexSource = q;
			// Makes the base Measure arrange every child to the largest child's width and height,
			// so a change of index does not change the group's layout size.
			SwitchEnableSizeMatch = true;
		}

		public override Vector2 Measure(LayoutElement.LayoutContext q)
		{
			Vector2 result = base.Measure(q);
			currentIndex = indexSource();
			SelectIndex(currentIndex);
			return result;
		}

		public override bool Update(GameTime q, Controller r)
		{
			int num = indexSource();
			if (num != currentIndex)
			{
				currentIndex = num;
				SelectIndex(num);
			}
			return base.Update(q, r);
		}
	}
}
