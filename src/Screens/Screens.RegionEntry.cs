/*
 * A horizontal menu row that shows a region's label next to a prompt. Opening the prompt passes
 * this row's region to onChosen and marks the prompt's root dirty.
 */
namespace Screens {
	using System;
	using Microsoft.Xna.Framework;
	using Callbacks;
	using Effects;
	using Profiles;
	using Statistics;
	public class RegionEntry : StackPanel {
		public RegionEntry(RegionCode region, Action<RegionCode> onChosen) {
			this.AddChild(new RegionLabel(region));
			MenuPrompt lI = new MenuPrompt(true);
			this.AddChild(lI);
			// The delegate captures region and onChosen, so each row reports its own region.
			lI.Opened += new Action<MenuPrompt>(delegate(MenuPrompt prompt) {
				onChosen(region);
				prompt.MarkRootDirty();
			});
			Orientation2 = GameEngine.Stacking.Horizontal;
			Padding = new Vector4(0.01f, 0.01f, 0f, 0.01f);
			EnabledColor = MenuFactory2.PanelColor;
		}
	}
}
