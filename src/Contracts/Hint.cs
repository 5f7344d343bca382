using System;
using System.Collections.Generic;
using Discord;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;

namespace Contracts
{
	/// <summary>
	/// A text zone on the ground of the menu world: a box of a size at a position (its top left
	/// corner, the box reaching down in Y), with text, drawn over the scene. Workers standing in
	/// the box select it; pressing confirm there presses it, letting go releases it.
	/// </summary>
	public class Hint
	{
		/// <summary>
		/// Where the text sits in the box: Left and BottomLeft at the left edge, Right at the right,
		/// Top at the top; otherwise as the axis says (Option0 left, Option1 centre, Option2 right),
		/// centred in height. The short-named members are the button looks named by their callers.
		/// </summary>
		public enum Alignment
		{
			Center,
			Left,
			Right,
			Top,
			BottomLeft,
			BrG,
			BrJ,
			BrM,
			BrN,
			BrT,
			BrU,
			BrW,
			BrY,
			Brl,
			Brr,
			Brt,
			Brv,
			BruI,
			BruJ,
			Bsa,
			BsC,
			BsD
		}

		private Vector3 position;

		private Vector2 size = new Vector2(7f, 2f);

		private string text = "";

		private List<Entry> entries;

		private Alignment alignment;

		private Axis axis;

		private Kind kind;

		private Vector4 color = Vector4.One;

		private float alpha = 1f;

		private float progress;

		private float textScale = 1f;

		private float borderWidth = 1.5f;

		private Vector2 textOffset;

		private bool visible;

		private bool active;

		private bool highlighted;

		private bool showBackground = true;

		private bool showBorder = true;

		private readonly HashSet<Worker> pressing = new HashSet<Worker>();

		private HashSet<Worker> holding;

		/// <summary>
		/// Draws the text upper-cased.
		/// </summary>
		public bool Uppercase;

		public Hint() : this(true)
		{
		}

		/// <summary>
		/// Without boxed the text stands on its own, with no background or border (the themed
		/// menu's panels).
		/// </summary>
		public Hint(bool boxed)
		{
			visible = true;
			showBackground = boxed;
			showBorder = boxed;
		}

		public Hint(Vector2 size, bool boxed) : this(boxed)
		{
			this.size = size;
		}

		public Vector3 GetPosition()
		{
			return position;
		}

		public void SetPosition(Vector3 value)
		{
			position = value;
		}

		public Vector2 GetSize()
		{
			return size;
		}

		public void SetSize(Vector2 value)
		{
			size = value;
		}

		public string GetText()
		{
			return text;
		}

		public void SetText(string value)
		{
			SetText(value, (List<Entry>)null);
		}

		/// <summary>
		/// Each U+E000 in the text shows the next of icons.
		/// </summary>
		public void SetText(string value, List<Entry> icons)
		{
			text = value ?? "";
			entries = icons;
		}

		/// <summary>
		/// With fit set, the box widens to hold the text.
		/// </summary>
		public void SetText(string value, bool fit)
		{
			SetText(value, (List<Entry>)null);
			if (fit)
			{
				size.X = Math.Max(size.X, GetTextWidth());
			}
		}

		/// <summary>
		/// The text's width in world units at the current text scale.
		/// </summary>
		public float GetTextWidth()
		{
			SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
			return font.MeasureString(text).X / font.LineSpacing * textScale;
		}

		public Alignment GetAlignment()
		{
			return alignment;
		}

		public void SetAlignment(Alignment value)
		{
			alignment = value;
		}

		public void SetAxis(Axis value)
		{
			axis = value;
		}

		/// <summary>
		/// The look state the game syncs between players.
		/// </summary>
		public Kind GetKind()
		{
			return kind;
		}

		/// <summary>
		/// With clearPress set, a press under way is dropped too.
		/// </summary>
		public void SetKind(Kind value, bool clearPress)
		{
			kind = value;
			if (clearPress)
			{
				pressing.Clear();
			}
		}

		/// <summary>
		/// Option1 highlights the box, Option0 takes the highlight off.
		/// </summary>
		public void SetOutcome(Outcome value)
		{
			highlighted = value != Outcome.Option0;
		}

		public Vector4 GetColor()
		{
			return color;
		}

		public void SetColor(Vector4 value)
		{
			color = value;
		}

		public void SetAlpha(float value)
		{
			alpha = value;
		}

		/// <summary>
		/// Fills that part (0 to 1) of the box from the left.
		/// </summary>
		public void SetProgress(float value)
		{
			progress = value;
		}

		/// <summary>
		/// The border's thickness in pixels; 0 draws none.
		/// </summary>
		public void SetBorderWidth(float value)
		{
			borderWidth = value;
		}

		public void SetTextScale(float value)
		{
			textScale = value;
		}

		/// <summary>
		/// Fits the text into the first width world units of the box rather than all of it (text
		/// wider than that is drawn smaller) and moves it top units down.
		/// </summary>
		public void SetTextOffset(float width, float top)
		{
			textOffset = new Vector2(width, top);
		}

		public bool IsVisible()
		{
			return visible;
		}

		public void SetVisible(bool value)
		{
			visible = value;
		}

		/// <summary>
		/// Active is the look of a box a worker stands in.
		/// </summary>
		public void SetActive(bool value)
		{
			active = value;
		}

		public void SetHighlighted(bool value)
		{
			highlighted = value;
		}

		public void SetShowBackground(bool value)
		{
			showBackground = value;
		}

		public void SetShowBorder(bool value)
		{
			showBorder = value;
		}

		public bool Contains(Vector3 point)
		{
			return point.X >= position.X && point.X <= position.X + size.X && point.Y <= position.Y && point.Y >= position.Y - size.Y;
		}

		public bool Contains(Worker worker)
		{
			return Contains(worker.WorldPosition);
		}

		/// <summary>
		/// True when there are workers and every one stands in the box.
		/// </summary>
		public bool ContainsAll(IEnumerable<Worker> workers)
		{
			bool any = false;
			foreach (Worker worker in workers)
			{
				if (!Contains(worker))
				{
					return false;
				}
				any = true;
			}
			return any;
		}

		public List<Worker> GetWorkersInside(IEnumerable<Worker> workers, Func<Worker, bool> filter = null)
		{
			List<Worker> inside = new List<Worker>();
			foreach (Worker worker in workers)
			{
				if (Contains(worker) && (filter == null || filter(worker)))
				{
					inside.Add(worker);
				}
			}
			return inside;
		}

		/// <summary>
		/// The first worker in the box that passes filter (any, when filter is null), or null.
		/// </summary>
		public Worker FindInside(IEnumerable<Worker> workers, Func<Worker, bool> filter = null)
		{
			List<Worker> inside = GetWorkersInside(workers, filter);
			return inside.Count > 0 ? inside[0] : null;
		}

		public bool IsUnselected(IEnumerable<Worker> workers)
		{
			return FindInside(workers) == null;
		}

		/// <summary>
		/// A worker in the box that took up confirm since the last call, or null: holding it down
		/// counts once, and a confirm already held at the first call waits for its release. The
		/// press is remembered for FindReleased.
		/// </summary>
		public Worker FindPressed(IEnumerable<Worker> workers, Func<Worker, bool> filter = null)
		{
			Worker found = null;
			HashSet<Worker> held = new HashSet<Worker>();
			foreach (Worker worker in GetWorkersInside(workers, filter))
			{
				if (worker.IsConfirmPressed)
				{
					pressing.Add(worker);
					held.Add(worker);
					if (found == null && holding != null && !holding.Contains(worker))
					{
						found = worker;
					}
				}
			}
			holding = held;
			return found;
		}

		/// <summary>
		/// True while a worker stands in the box (a station's stand fills while it is stood on).
		/// </summary>
		public bool IsPressed(IEnumerable<Worker> workers)
		{
			return FindInside(workers) != null;
		}

		/// <summary>
		/// A worker that pressed in the box and has let go of confirm while still in it, or null.
		/// A worker that walks out while pressing does not release it.
		/// </summary>
		public Worker FindReleased(IEnumerable<Worker> workers, Func<Worker, bool> filter = null)
		{
			Worker released = null;
			List<Worker> inside = GetWorkersInside(workers, filter);
			foreach (Worker worker in new List<Worker>(pressing))
			{
				if (!inside.Contains(worker))
				{
					pressing.Remove(worker);
				}
				else if (!worker.IsConfirmPressed)
				{
					pressing.Remove(worker);
					if (released == null)
					{
						released = worker;
					}
				}
			}
			return released;
		}

		/// <summary>
		/// Takes a finished press: presses still held must be let go and made again to count.
		/// </summary>
		public void Click()
		{
			pressing.Clear();
		}

		/// <summary>
		/// Forgets the workers and icons the box refers to.
		/// </summary>
		public void Release()
		{
			pressing.Clear();
			entries = null;
		}

		/// <summary>
		/// Draws the box on the ground in world units (1 a line of text), so it turns and
		/// foreshortens with the camera as the ground does; the border's pixels are measured where
		/// the box stands.
		/// </summary>
		public void Draw(FrameContext frame)
		{
			if (!visible || alpha <= 0f)
			{
				return;
			}
			OverlayRenderer overlay = frame.Input2.Batcher;
			Vector2 topLeft = new Vector2(position.X, -position.Y);
			Vector2 extent = size;
			float pixel = size.Y / Math.Max(Vector2.Distance(overlay.ProjectToScreen(position), overlay.ProjectToScreen(position - new Vector3(0f, size.Y, 0f))), 1f);
			Color tint = new Color(color) * alpha;
			overlay.BeginOverlay(false, true);
			if (showBackground)
			{
				overlay.DrawLineSegment(topLeft + new Vector2(0f, extent.Y / 2f), extent.X, 0f, extent.Y, Vector2.Zero, Color.Black * (active ? 0.6f : 0.4f) * alpha);
			}
			if (progress > 0f)
			{
				overlay.DrawLineSegment(topLeft + new Vector2(0f, extent.Y / 2f), extent.X * MathHelper.Clamp(progress, 0f, 1f), 0f, extent.Y, Vector2.Zero, tint * 0.5f);
			}
			if (showBorder && borderWidth > 0f)
			{
				overlay.DrawBox(topLeft, extent, Vector2.Zero, (highlighted || active ? 2f * borderWidth : borderWidth) * pixel, tint);
			}
			SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
			float scale = textScale / font.LineSpacing;
			string shown = Uppercase ? text.ToUpperInvariant() : text;
			Vector2 textSize = font.MeasureString(shown) * scale;
			float fit = (textOffset.X > 0f ? textOffset.X : size.X) - 0.4f;
			if (fit > 0f && textSize.X > fit)
			{
				scale *= fit / textSize.X;
				textSize = font.MeasureString(shown) * scale;
			}
			Vector2 at = topLeft + new Vector2(0f, textOffset.Y);
			Axis horizontal = axis;
			if (alignment == Alignment.Left || alignment == Alignment.BottomLeft)
			{
				horizontal = Axis.Option0;
			}
			else if (alignment == Alignment.Right)
			{
				horizontal = Axis.Option2;
			}
			if (horizontal == Axis.Option0)
			{
				at.X += 0.2f;
			}
			else if (horizontal == Axis.Option2)
			{
				at.X += extent.X - 0.2f;
			}
			else
			{
				at.X += extent.X / 2f;
			}
			if (alignment == Alignment.BottomLeft)
			{
				at.Y += extent.Y - textSize.Y;
			}
			else if (alignment != Alignment.Top)
			{
				at.Y += (extent.Y - textSize.Y) / 2f;
			}
			overlay.DrawRichText2D(shown, entries == null ? null : new List<Entry>(entries), at, Vector2.Zero, font, scale, tint, horizontal);
			overlay.EndOverlay();
		}
	}
}
