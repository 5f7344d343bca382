/*
 * A five-entry selector of render quality levels. The constructor fills the entries and preselects
 * the view manager's current mode. Each later Attach pushes the selected level to the view manager
 * and stores it as the integer setting "quality".
 */
using Gameplay;
using Protocols;
using Scripting;
using Support;
using RenderQuality = Support.BlueprintRenderer.RenderQuality;

namespace Callbacks
{
	public class QualityOptions : SelectorControl<RenderQuality>
	{
		public QualityOptions() : base(Strings.Instance.Quality, Switch.Off, false)
		{
			// Each label is the next name up: Minimal shows Low, and Ultra reuses the Exquisite
			// text followed by " 2".
			items.Add(new ItemSlot<RenderQuality>(RenderQuality.Minimal, Strings.GetText(Strings.Instance.Low)));
			items.Add(new ItemSlot<RenderQuality>(RenderQuality.Low, Strings.GetText(Strings.Instance.Medium)));
			items.Add(new ItemSlot<RenderQuality>(RenderQuality.Medium, Strings.GetText(Strings.Instance.High)));
			items.Add(new ItemSlot<RenderQuality>(RenderQuality.High, Strings.GetText(Strings.Instance.Exquisite)));
			items.Add(new ItemSlot<RenderQuality>(RenderQuality.Ultra, Strings.GetText(Strings.Instance.Exquisite) + " 2"));
			SelectValue(GameContext.GetCurrent().GetViewManager().GetMode());
		}

		protected override void Attach(int i)
		{
			base.Attach(i);
			GameContext.GetCurrent().GetViewManager().SetMode(SelectedValue(), false);
			GameContext.GetCurrent().GetSettings().SetInt("quality", (int)SelectedValue());
		}
	}
}
