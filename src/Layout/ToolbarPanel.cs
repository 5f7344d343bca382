/*
 * Lays out and draws a list of text widgets in lines, with sizes given as fractions of viewport
 * height and converted to pixels. Initialize binds the item list to a network sender, which
 * Serialize pushes with the slot and AddItem calls after each append. MeasureItems and Draw walk
 * the items alike: an enabled item moves the cursor right, and a disabled one wraps to a new line.
 */
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Interop2;
using Microsoft.Xna.Framework;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;

namespace Layout;
public class ToolbarPanel : Context, Rendering.IEventListener
{
	private List<TextWidget> items = new List<TextWidget>();

	/// <summary>
	/// Margin before the first item, as a fraction of viewport height: at 1000 pixels high, 0.0314
	/// becomes 31.4 pixels.
	/// </summary>
	public static Vector2 PanelOffset = new Vector2(0.0314f, 0.0314f);

	public const float LineHeightFactor = 0.0002037037f;

	public static Vector2 ItemSpacing = new Vector2(0.010466666f, 0.010466666f);

	public Sender ItemsBinding;

	/// <summary>
	/// Extra horizontal shift in raw pixels, read once from settings (0 when unset). It is added
	/// after scaling, so it does not grow with the viewport.
	/// </summary>
	private int offsetX;

	public ToolbarPanel()
		: base(Switch.On)
	{
		offsetX = GameContext.GetCurrent().GetSettings().GetInt("TaskbarOffsetX", 0);
	}

	public override void Serialize(ref LqBuffer q)
	{
		q.PushAll(ItemsBinding, (Sender)Slot);
	}

	public override void Initialize()
	{
		base.Initialize();
		ItemsBinding = NetSerializers.CreateSender<TextWidget>(Priority.Medium, (Context owner) => ((ToolbarPanel)owner).items, (Context owner, List<TextWidget> value) => ((ToolbarPanel)owner).items = value, this.FindById);
	}

	public void AddItem(TextWidget q)
	{
		items.Add(q);
		ItemsBinding.Remove(this);
	}

	/// <summary>
	/// Pixel size of the first q items, or of all items if q exceeds the count. Each item adds its
	/// width plus three spacings. A disabled item zeroes X and adds its height plus three spacings
	/// to Y, so X holds only the last line's width.
	/// </summary>
	public Vector2 MeasureItems(int q)
	{
		Vector2 result = Vector2.Zero;
		foreach (TextWidget item in items.Take(q))
		{
			result.X += item.MeasureWidth(0.0002037037f) + ItemSpacing.X * 3f;
			if (!item.IsEnabled())
			{
				result.X = 0f;
				result.Y += item.MeasureHeight(0.0002037037f) + ItemSpacing.Y * 3f;
			}
		}
		result.X += PanelOffset.X;
		result.Y += PanelOffset.Y;
		result *= GameContext.GetCurrent().GetViewManager().ViewportHeight;
		result.X += offsetX;
		return result;
	}

	public Vector2 GetItemOffset(int q)
	{
		Vector2 result = Vector2.Zero;
		result.X = (items[q].MeasureWidth(0.0002037037f) + ItemSpacing.X * 2f);
		result.Y = (items[q].MeasureHeight(0.0002037037f) + ItemSpacing.Y * 2f);
		result *= GameContext.GetCurrent().GetViewManager().ViewportHeight;
		return result;
	}

	public void Draw(FrameContext q)
	{
		if (GameContext.GetCurrent().GetShowFps())
		{
			return;
		}
		_ = q.Input2.ViewportWidth;
		float scale = q.Input2.ViewportHeight;
		GameContext.GetCurrent().GetScreenManager().Font();
		float num = q.Input2.Batcher.Scale;
		// Text scale follows the viewport height and the batcher scale: at 1080 pixels high and
		// batcher scale 1 it is about 0.22.
		float num2 = 0.0002037037f * scale * num;
		if (GameApp.GetActiveScreen() != null)
		{
			GameApp.GetActiveScreen().GetPriority();
		}
		Vector2 vector = new Vector2(ItemSpacing.X * scale * num, ItemSpacing.Y * scale * num);
		// Cursor start. x keeps its left edge so that a disabled item can wrap back to it.
		Vector2 vector2 = new Vector2((float)offsetX + PanelOffset.X * scale * num, PanelOffset.Y * scale * num);
		float x = vector2.X;
		Vector2 zero = Vector2.Zero;
		foreach (TextWidget item in items)
		{
			zero = item.Draw(q, num2, vector2, vector);
			if (item.IsEnabled())
			{
				if (zero.X != 0f)
				{
					vector2.X += zero.X + vector.X;
				}
			}
			else
			{
				vector2.X = x;
				vector2.Y += zero.Y + vector.Y;
			}
		}
	}
}
