/*
 * A stack panel whose added children all go into one inner page switcher. Hovering shows page 1
 * and leaving shows page 0, so the first two children serve as the normal and hovered looks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Effects;
using Presentation;
using Statistics;

namespace Components
{
	internal class SelectableGroup : StackPanel
	{
		private int selectedPage;

		private SwitchGroup pages = new SwitchGroup();

		public SelectableGroup()
		{
			// Calls base.AddChild because this class's own AddChild override would put the
			// switcher inside itself.
			base.AddChild(pages);
			HoverStarted += q =>
			{
				(q as SelectableGroup).SelectPage(1);
				// Reset after each page change so layout is recomputed for the newly shown page.
				q.Reset();
			};
			HoverEnded += q =>
			{
				(q as SelectableGroup).SelectPage(0);
				q.Reset();
			};
		}

		public override Vector2 Measure(LayoutElement.LayoutContext q)
		{
			Vector2 result = base.Measure(q);
			pages.SelectIndex(selectedPage);
			return result;
		}

		private void SelectPage(int q)
		{
			selectedPage = q;
			pages.SelectIndex(q);
		}

		public override void AddChild(LayoutElement q)
		{
			pages.AddChild(q);
		}
	}
}
