/*
 * Lays child elements out in one row or column and draws only a window of them, with a scrollbar
 * when they overflow the available size or MaxSize. It also moves a selection through the children
 * with the menu buttons. Measure fixes the size, the visible count and the scrollbar length, the
 * Arrange methods stretch children across the cross axis, Draw paints the visible window, and
 * Update handles input. Linked previous and next panels form a chain: when the selection runs past
 * either end, the IsDirty flag and the selection pass to the neighbour. Child replacements are
 * queued and applied at the end of Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using GameEngine;
using Callbacks;
using Contracts;
using Profiles;
using Protocols;
using Statistics;

namespace Effects
{
	public class StackPanel : ContainerBase
	{
		public ContainerCallback FocusGained;

		public ContainerCallback FocusLost;

		public ContainerCallback HoverStarted;

		public ContainerCallback HoverEnded;

		public ContainerCallback PressedRight;

		public ContainerCallback PressedLeft;

		public bool EnableUnevenScroll;

		public bool WrapAround;

		public bool HighlightWithoutFocus;

		public LayoutElement FocusRoot;

		/// <summary>
		/// Index of the first child Draw paints; Measure and Update shift it so the selected child
		/// stays inside the window.
		/// </summary>
		public int FirstVisibleIndex;

		public GameEngine.Stacking Orientation2 = GameEngine.Stacking.Vertical;

		/// <summary>
		/// Cap on the stacking-axis size, applied only when EnableNavigation is set; with
		/// EnableUnevenScroll an overflowing panel takes exactly this size.
		/// </summary>
		public float MaxSize = 1.25f;

		public float ScrollbarThickness = 0.006f;

		private StackPanel nextContainer;

		private StackPanel prevContainer;

		private List<LayoutElement> children = new List<LayoutElement>();

		/// <summary>
		/// Scrollbar length in layout units, written only when Measure finds the children
		/// overflowing. A positive value turns on the scrollbar in Draw and drops display:flex in
		/// BuildMarkup.
		/// </summary>
		private float scrollbarLength;

		/// <summary>
		/// Number of children shown from FirstVisibleIndex on; Measure keeps it at least 1.
		/// </summary>
		private int visibleCount;

		/// <summary>
		/// Raw selection; Update may briefly leave it at -1 or at children.Count while handing
		/// focus to a linked panel.
		/// </summary>
		private int selectedIndex;

		/// <summary>
		/// Replacements queued by ReplaceChild; Update runs and clears them after its child loop,
		/// so the children list is not replaced during that loop.
		/// </summary>
		private Action pendingSwap;

		/// <summary>
		/// Maps markup property names to setters on this type. PrevContainer and NextContainer go
		/// through the properties, which also write the back link on the other panel; the lowercase
		/// names write only this panel's field.
		/// </summary>
		static StackPanel()
		{
			UiParser.RegisterProperty("OnFocusLose", (element, value) => (element as StackPanel).FocusLost += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("EnableUnevenScroll", (element, value) => (element as StackPanel).EnableUnevenScroll = (bool)value, UiParser.PropertyType.Bool);
			UiParser.RegisterProperty("OnFocus", (element, value) => (element as StackPanel).FocusGained += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("OnHover", (element, value) => (element as StackPanel).HoverStarted += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("OnHoverLose", (element, value) => (element as StackPanel).HoverEnded += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("OnPressRight", (element, value) => (element as StackPanel).PressedRight += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("OnPressLeft", (element, value) => (element as StackPanel).PressedLeft += (ContainerCallback)value, UiParser.PropertyType.Event);
			UiParser.RegisterProperty("MaxSize", (element, value) => (element as StackPanel).MaxSize = (float)value, UiParser.PropertyType.Float);
			// When the string is no enum name, TryParse leaves Orientation2 at the enum's zero
			// value.
			UiParser.RegisterProperty("Stacking", (element, value) => Enum.TryParse<GameEngine.Stacking>((string)value, out (element as StackPanel).Orientation2), UiParser.PropertyType.Enum);
			UiParser.RegisterProperty("PrevContainer", (element, value) => (element as StackPanel).PrevContainer = value as StackPanel, UiParser.PropertyType.Element);
			UiParser.RegisterProperty("NextContainer", (element, value) => (element as StackPanel).NextContainer = value as StackPanel, UiParser.PropertyType.Element);
			UiParser.RegisterProperty("prevContainer", (element, value) => (element as StackPanel).prevContainer = value as StackPanel, UiParser.PropertyType.Element);
			UiParser.RegisterProperty("nextContainer", (element, value) => (element as StackPanel).nextContainer = value as StackPanel, UiParser.PropertyType.Element);
			UiParser.RegisterProperty("HighlightWithoutFocus", (element, value) => (element as StackPanel).HighlightWithoutFocus = (bool)value, UiParser.PropertyType.Bool);
		}

		public bool IsHovered { get; private set; }

		public bool WasFocused { get; private set; }

		/// <summary>
		/// Setting a panel here also points that panel's prevContainer back at this one, so Update
		/// can hand focus in both directions.
		/// </summary>
		public StackPanel NextContainer
		{
			get
			{
				return this.nextContainer;
			}
			set
			{
				this.nextContainer = value;
				if (value != null)
				{
					value.prevContainer = this;
				}
			}
		}

		public StackPanel PrevContainer
		{
			get
			{
				return this.prevContainer;
			}
			set
			{
				this.prevContainer = value;
				if (value != null)
				{
					value.nextContainer = this;
				}
			}
		}

		/// <summary>
		/// ReadOnlyCollection wraps the list rather than copying it, so base.elements always
		/// reflects later adds, swaps and clears.
		/// </summary>
		public StackPanel()
		{
			base.elements = new ReadOnlyCollection<LayoutElement>(this.children);
		}

		/// <summary>
		/// Returns null while the raw index is outside the list, e.g. -1 during a handoff to the
		/// previous panel.
		/// </summary>
		public LayoutElement SelectedElement
		{
			get
			{
				if (this.selectedIndex < 0 || this.selectedIndex >= this.children.Count)
				{
					return null;
				}
				return this.children[this.selectedIndex];
			}
		}

		public override void AddChild(LayoutElement element)
		{
			element.Parent = this;
			this.children.Add(element);
			// A zeroed ArrangedSize marks the layout as needing a new measure.
			this.ArrangedSize = Vector2.Zero;
		}

		/// <summary>
		/// Sums the children's sizes along the stacking axis and takes the largest size across it.
		/// Each child is measured against the space the earlier children left, unless this panel is
		/// a navigation root: then every child gets the full capped space.
		/// </summary>
		protected new Vector2 MeasureSize(LayoutContext context)
		{
			Vector2 total = Vector2.Zero;
			Vector2 available = context.AvailableSize;
			if (this.Orientation2 == GameEngine.Stacking.Vertical)
			{
				available.Y = Math.Min(available.Y, this.EnableNavigation ? this.MaxSize : float.PositiveInfinity);
				foreach (LayoutElement child in this.children)
				{
					context.AvailableSize = available;
					Vector2 childSize = child.MeasureSize(context);
					if (!this.IsNavigationRoot)
					{
						available.Y -= childSize.Y;
					}
					// Once space runs out, the child is measured again against a fixed 10 units
					// instead of a negative size. Example: 0.5 left, child takes 0.7, which leaves
					// -0.2, so the child is re-measured with 10.
					if (available.Y < 0f)
					{
						available.Y = 10f;
						child.IsArranged = false;
						context.AvailableSize = available;
						childSize = child.MeasureSize(context);
					}
					total.X = Math.Max(total.X, childSize.X);
					total.Y += childSize.Y;
				}
			}
			else
			{
				available.X = Math.Min(available.X, this.EnableNavigation ? this.MaxSize : float.PositiveInfinity);
				foreach (LayoutElement child in this.children)
				{
					context.AvailableSize = available;
					Vector2 childSize = child.MeasureSize(context);
					if (!this.IsNavigationRoot)
					{
						available.X -= childSize.X;
					}
					if (available.X < 0f)
					{
						available.X = 10f;
						context.AvailableSize = available;
						childSize = child.MeasureSize(context);
						available.X -= childSize.X;
					}
					total.Y = Math.Max(total.Y, childSize.Y);
					total.X += childSize.X;
				}
			}
			return total;
		}

		/// <summary>
		/// Same value as EnableNavigation.
		/// </summary>
		public bool IsNavigationRoot
		{
			get
			{
				return this.EnableNavigation;
			}
		}

		public int SelectedIndex
		{
			get
			{
				// Clamped into 0..Count-1, and 0 for an empty panel (max(min(-1, i), 0) = 0); the
				// setter stores the value unclamped.
				return Math.Max(Math.Min(this.children.Count - 1, this.selectedIndex), 0);
			}
			set
			{
				this.selectedIndex = value;
			}
		}

		public int RawSelectedIndex
		{
			get
			{
				return this.selectedIndex;
			}
		}

		/// <summary>
		/// A navigation-enabled panel becomes the OwnerNode of its children; otherwise the children
		/// inherit this panel's owner, so input is coordinated by the nearest navigating ancestor.
		/// </summary>
		public override Vector2 Measure(LayoutContext context)
		{
			if (this.EnableNavigation)
			{
				foreach (LayoutElement child in this.children)
				{
					child.OwnerNode = this;
				}
			}
			else
			{
				foreach (LayoutElement child in this.children)
				{
					child.OwnerNode = this.OwnerNode;
				}
			}
			// FocusRoot climbs to the highest ancestor reached without passing a
			// navigation-enabled parent; Update compares it with the owner's SelectedElement to
			// decide hover.
			this.FocusRoot = this;
			while (this.FocusRoot.Parent != null && !this.FocusRoot.Parent.EnableNavigation)
			{
				this.FocusRoot = this.FocusRoot.Parent;
			}
			Vector2 size = this.MeasureSize(context);
			this.visibleCount = this.children.Count;
			if (this.Orientation2 == GameEngine.Stacking.Vertical)
			{
				float limit = Math.Min(context.AvailableSize.Y, this.EnableNavigation ? this.MaxSize : float.PositiveInfinity);
				// On overflow, the visible count comes from the average child size. Example: 10
				// children averaging 0.2 with limit 1.25 give visibleCount 6 and size 1.2. The
				// scrollbar length is 6/10 × 1.2 = 0.72, and the right padding grows to hold the
				// bar.
				if (size.Y > limit)
				{
					float average = this.children.Average((LayoutElement child) => child.MeasureSize(context).Y);
					this.visibleCount = (int)(limit / average);
					this.scrollbarLength = (float)this.visibleCount / (float)this.children.Count;
					size.Y = (float)this.visibleCount * average;
					if (this.EnableUnevenScroll)
					{
						size.Y = this.MaxSize;
					}
					this.scrollbarLength *= size.Y;
					this.Padding.Z = Math.Max(this.ScrollbarThickness, this.Padding.Z);
				}
				float width = size.X;
				foreach (LayoutElement child in this.children)
				{
					child.ArrangeHorizontal(width);
				}
			}
			if (this.Orientation2 == GameEngine.Stacking.Horizontal)
			{
				float limit = Math.Min(context.AvailableSize.X, this.EnableNavigation ? this.MaxSize : float.PositiveInfinity);
				if (size.X > limit)
				{
					float average = this.children.Average((LayoutElement child) => child.MeasureSize(context).X);
					this.visibleCount = (int)(limit / average);
					this.scrollbarLength = (float)this.visibleCount / (float)this.children.Count;
					size.X = (float)this.visibleCount * average;
					if (this.EnableUnevenScroll)
					{
						size.X = this.MaxSize;
					}
					this.scrollbarLength *= size.X;
					this.Padding.W = Math.Max(this.ScrollbarThickness, this.Padding.W);
				}
				float height = size.Y;
				foreach (LayoutElement child in this.children)
				{
					child.ArrangeVertical(height);
				}
			}
			// Keeps Draw showing at least one child and keeps the scrollbar divisor from being the
			// full count on a tiny limit.
			this.visibleCount = Math.Max(this.visibleCount, 1);
			this.ArrangedSize = size;
			// With uneven scrolling, the window first pulls FirstVisibleIndex back while earlier
			// children still fit the spare space. It then pushes it forward until SelectedIndex is
			// inside the window.
			if (this.EnableUnevenScroll)
			{
				float remaining = this.UpdateVisibleCount();
				if (this.FirstVisibleIndex > 0 || this.SelectedIndex > 0)
				{
					while (this.FirstVisibleIndex > 0 && remaining > 0f)
					{
						this.FirstVisibleIndex--;
						if (this.Orientation2 == GameEngine.Stacking.Horizontal)
						{
							remaining -= this.children[this.FirstVisibleIndex].GetHorizontalSpace();
						}
						else
						{
							remaining -= this.children[this.FirstVisibleIndex].GetVerticalSpace();
						}
						// The step that overdrew the space is undone, and the negative remainder
						// ends the loop.
						if (remaining < 0f)
						{
							this.FirstVisibleIndex++;
						}
					}
					this.UpdateVisibleCount();
					while (this.FirstVisibleIndex + this.visibleCount <= this.SelectedIndex)
					{
						this.FirstVisibleIndex++;
						this.UpdateVisibleCount();
					}
				}
			}
			return size;
		}

		/// <summary>
		/// Recounts the visible children when the width changed. A vertical stack, or a single
		/// child, is stretched to the width minus both side margins and paddings, when horizontal
		/// matching is set.
		/// </summary>
		public override bool ArrangeHorizontal(float width)
		{
			bool changed = base.ArrangeHorizontal(width);
			if (changed && this.EnableUnevenScroll)
			{
				this.UpdateVisibleCount();
			}
			if (this.Orientation.HasFlag(GameEngine.AxisMatch.Horizontal))
			{
				if (this.Orientation2 == GameEngine.Stacking.Vertical || this.children.Count == 1)
				{
					float inset = this.Margin.X + this.Margin.Z + this.Padding.X + this.Padding.Z;
					foreach (LayoutElement child in base.elements)
					{
						child.ArrangeHorizontal(width - inset);
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// Mirror of ArrangeHorizontal for height: horizontal stacks, or a single child, get the
		/// height minus top and bottom margin and padding.
		/// </summary>
		public override void ArrangeVertical(float height)
		{
			base.ArrangeVertical(height);
			if (this.Orientation.HasFlag(GameEngine.AxisMatch.Vertical))
			{
				if (this.EnableUnevenScroll)
				{
					this.UpdateVisibleCount();
				}
				if (this.Orientation2 == GameEngine.Stacking.Horizontal || this.children.Count == 1)
				{
					float inset = this.Margin.Y + this.Margin.W + this.Padding.Y + this.Padding.W;
					this.children.ForEach((LayoutElement child) => child.ArrangeVertical(height - inset));
				}
			}
		}

		/// <summary>
		/// Returns whether the target was found, by reference or else by equal FormId; the swap
		/// itself is deferred to the end of Update.
		/// </summary>
		public override bool ReplaceChild(LayoutElement after, LayoutElement element)
		{
			if (after is StackPanel && element is StackPanel)
			{
				StackPanel oldPanel = after as StackPanel;
				StackPanel newPanel = element as StackPanel;
				// When the old panel has IsDirty set and the new one has enough elements, the
				// selection carries over and the window keeps the same offset. Example: old
				// selection 5 and first visible 3 give new first visible 5 + 3 - 5 = 3, capped at
				// the child count.
				if (newPanel.elements.Count > oldPanel.selectedIndex && after.IsDirty)
				{
					newPanel.selectedIndex = oldPanel.selectedIndex;
					newPanel.FirstVisibleIndex = Math.Min(newPanel.children.Count, newPanel.selectedIndex + oldPanel.FirstVisibleIndex - oldPanel.selectedIndex);
				}
			}
			int index = this.children.IndexOf(after);
			if (index < 0 && after.FormId != null)
			{
				for (int i = 0; i < this.children.Count; i++)
				{
					if (this.children[i].FormId == after.FormId)
					{
						index = i;
						break;
					}
				}
			}
			element.Parent = this;
			if (index >= 0)
			{
				lock (this)
				{
					this.pendingSwap += delegate ()
					{
						this.children[index] = element;
						this.Reset();
					};
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each visible child gets a background box over its arranged size plus padding. The
		/// selected child uses EnabledColor when this panel has IsDirty set or
		/// HighlightWithoutFocus is on. The pen then advances by the child's space along the
		/// stacking axis.
		/// </summary>
		public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha)
		{
			Vector2 origin = position;
			for (int i = this.FirstVisibleIndex; i < Math.Min(this.FirstVisibleIndex + this.visibleCount, this.children.Count); i++)
			{
				LayoutElement child = this.children[i];
				Vector2 childPosition = position;
				childPosition.X += child.Margin.X + child.Spacing.X;
				childPosition.Y += child.Margin.Y + child.Spacing.Y;
				Vector2 boxSize = child.ArrangedSize + new Vector2(child.Padding.X + child.Padding.Z, child.Padding.Y + child.Padding.W);
				if (i == this.selectedIndex && (this.IsDirty || this.HighlightWithoutFocus))
				{
					renderer.DrawScaledTexture(childPosition, boxSize, Vector2.Zero, child.EnabledColor * alpha);
				}
				else
				{
					renderer.DrawScaledTexture(childPosition, boxSize, Vector2.Zero, child.Color * alpha);
				}
				childPosition.X += child.Padding.X;
				childPosition.Y += child.Padding.Y;
				child.Draw(renderer, gameTime, childPosition, alpha);
				if (this.Orientation2 == GameEngine.Stacking.Horizontal)
				{
					position.X += child.GetHorizontalSpace();
				}
				else
				{
					position.Y += child.GetVerticalSpace();
				}
			}
			position = origin;
			// The visibleCount < Count check also keeps the divisor Count - visibleCount above
			// zero.
			if (this.scrollbarLength > 0f && this.visibleCount < this.children.Count)
			{
				if (this.Orientation2 == GameEngine.Stacking.Vertical)
				{
					// The thumb offset scales FirstVisibleIndex over the free track. Example:
					// first 2, 10 children, 6 visible, size 1.2, bar 0.72 gives offset 2/4 × 0.48
					// = 0.24.
					float offset = (float)this.FirstVisibleIndex / (float)(this.children.Count - this.visibleCount) * (this.ArrangedSize.Y - this.scrollbarLength);
					float x = this.ArrangedSize.X + this.Padding.X;
					float length = Math.Min(this.ArrangedSize.Y + this.Padding.W - offset, this.scrollbarLength);
					renderer.DrawScaledTexture(position + new Vector2(x, offset), new Vector2(this.ScrollbarThickness, length), Vector2.Zero, Microsoft.Xna.Framework.Color.White * alpha);
					return;
				}
				float offsetX = (float)this.FirstVisibleIndex / (float)(this.children.Count - this.visibleCount) * (this.ArrangedSize.X - this.scrollbarLength);
				float y = this.ArrangedSize.Y + this.Padding.Y;
				float lengthX = Math.Min(this.ArrangedSize.X + this.Padding.Z - offsetX, this.scrollbarLength);
				renderer.DrawScaledTexture(position + new Vector2(offsetX, y), new Vector2(lengthX, this.ScrollbarThickness), Vector2.Zero, Microsoft.Xna.Framework.Color.White * alpha);
			}
		}

		/// <summary>
		/// Counts how many children from FirstVisibleIndex fit the arranged size. Example: size
		/// 1.0, children 0.3 each, first 2: the sum passes 1.0 at index 5, so visibleCount becomes
		/// 3 and 0 is returned. If all fit, the spare MaxSize - used is returned.
		/// </summary>
		private float UpdateVisibleCount()
		{
			float available = (this.Orientation2 == GameEngine.Stacking.Horizontal) ? this.ArrangedSize.X : this.ArrangedSize.Y;
			float used = 0f;
			for (int i = this.FirstVisibleIndex; i < this.children.Count; i++)
			{
				used += (this.Orientation2 == GameEngine.Stacking.Horizontal) ? this.children[i].GetHorizontalSpace() : this.children[i].GetVerticalSpace();
				if (available < used)
				{
					this.visibleCount = Math.Max(1, i - this.FirstVisibleIndex);
					return 0f;
				}
			}
			this.visibleCount = Math.Min(this.children.Count, this.children.Count - this.FirstVisibleIndex + 1);
			return this.MaxSize - used;
		}

		/// <summary>
		/// Main-axis buttons follow this panel's stacking, and cross-axis buttons follow the
		/// owner's: Right/Left under a vertical owner or none, Down/Up under a horizontal one.
		/// IsDirty drives focus events, selection moves, hand-offs and accept/back; children are
		/// then updated and queued swaps applied.
		/// </summary>
		public override bool Update(GameTime gameTime, Controller controller)
		{
			ControllerState.Button nextButton = (this.Orientation2 == GameEngine.Stacking.Horizontal) ? ControllerState.Button.MenuRight : ControllerState.Button.MenuDown;
			ControllerState.Button prevButton = (this.Orientation2 == GameEngine.Stacking.Horizontal) ? ControllerState.Button.MenuLeft : ControllerState.Button.MenuUp;
			ControllerState.Button crossNextButton;
			if (this.OwnerNode == null)
			{
				crossNextButton = ControllerState.Button.MenuRight;
			}
			else
			{
				crossNextButton = (this.OwnerNode.Orientation2 != GameEngine.Stacking.Horizontal) ? ControllerState.Button.MenuRight : ControllerState.Button.MenuDown;
			}
			ControllerState.Button crossPrevButton;
			if (this.OwnerNode == null)
			{
				crossPrevButton = ControllerState.Button.MenuLeft;
			}
			else
			{
				crossPrevButton = (this.OwnerNode.Orientation2 != GameEngine.Stacking.Horizontal) ? ControllerState.Button.MenuLeft : ControllerState.Button.MenuUp;
			}
			// FocusGained fires only on the update where IsDirty turns on, since WasFocused stores
			// the previous frame's state.
			if (this.IsDirty && !this.WasFocused)
			{
				this.FocusGained?.Invoke(this);
				if (!this.EnableNavigation && this.IsDirty)
				{
					base.MarkDirty();
				}
			}
			this.WasFocused = this.IsDirty;
			// Hovered when this panel has IsDirty set, or when the owner has IsDirty set and has
			// selected the element this panel counts as its FocusRoot; the hover events fire only
			// on a change.
			bool hovered = this.IsDirty || (this.OwnerNode != null && this.OwnerNode.IsDirty && this.OwnerNode.SelectedElement == this.FocusRoot);
			if (hovered != this.IsHovered)
			{
				if (hovered)
				{
					this.HoverStarted?.Invoke(this);
				}
				else
				{
					this.HoverEnded?.Invoke(this);
				}
			}
			this.IsHovered = hovered;
			if (this.IsHovered)
			{
				if (this.PressedLeft != null && this.theme.IsHeld(crossPrevButton, false, controller))
				{
					this.PressedLeft(this);
				}
				if (this.PressedRight != null && this.theme.IsHeld(crossNextButton, false, controller))
				{
					this.PressedRight(this);
				}
			}
			base.Update(gameTime, controller);
			if (this.IsDirty && base.elements.Count > 0)
			{
				// An index left out of range, e.g. by another panel setting SelectedIndex, hands
				// IsDirty to the linked panel on that side.
				if (this.selectedIndex < 0 && this.prevContainer != null)
				{
					this.prevContainer.IsDirty = true;
					this.IsDirty = false;
					this.prevContainer.FocusGained?.Invoke(this);
				}
				if (this.selectedIndex >= this.children.Count && this.nextContainer != null)
				{
					this.nextContainer.IsDirty = true;
					this.IsDirty = false;
					this.nextContainer.FocusGained?.Invoke(this);
				}
				if (this.theme.IsHeld(prevButton, false, controller))
				{
					// Moving back from index 0 with a previous panel gives raw -1. IsDirty then
					// passes to that panel with its last child selected. Otherwise the window
					// scrolls back when the selection leaves the top, or on every step when
					// WrapAround is set.
					if (this.SelectedIndex > 0 || this.prevContainer != null)
					{
						this.SelectedIndex = this.SelectedIndex - 1;
						if (this.selectedIndex == -1)
						{
							this.prevContainer.IsDirty = true;
							this.prevContainer.SelectedIndex = this.prevContainer.children.Count - 1;
							this.IsDirty = false;
							this.prevContainer.FocusGained?.Invoke(this);
						}
						else if (this.FirstVisibleIndex > this.SelectedIndex || (this.WrapAround && this.FirstVisibleIndex > 0))
						{
							this.FirstVisibleIndex--;
							if (this.EnableUnevenScroll)
							{
								while (this.FirstVisibleIndex > this.SelectedIndex)
								{
									this.FirstVisibleIndex--;
								}
								this.UpdateVisibleCount();
							}
						}
					}
				}
				if (this.theme.IsHeld(nextButton, false, controller))
				{
					// Passing the last child, or reaching the window's end with WrapAround and a
					// next panel, hands IsDirty to the next panel at index 0. Its WasFocused is
					// set so its own Update does not fire FocusGained a second time.
					if (this.SelectedIndex < this.children.Count - 1 || this.nextContainer != null)
					{
						this.SelectedIndex = this.SelectedIndex + 1;
						if (this.selectedIndex == this.children.Count || (this.nextContainer != null && this.WrapAround && this.FirstVisibleIndex + this.visibleCount == this.children.Count))
						{
							this.nextContainer.IsDirty = true;
							this.nextContainer.SelectedIndex = 0;
							this.IsDirty = false;
							this.nextContainer.WasFocused = true;
							this.nextContainer.FocusGained?.Invoke(this.nextContainer);
						}
						else if ((this.FirstVisibleIndex + this.visibleCount <= this.SelectedIndex && this.FirstVisibleIndex + this.visibleCount < this.children.Count) || (this.WrapAround && this.FirstVisibleIndex + this.visibleCount < this.children.Count))
						{
							this.FirstVisibleIndex++;
							if (this.EnableUnevenScroll)
							{
								this.UpdateVisibleCount();
								while (this.FirstVisibleIndex + this.visibleCount <= this.SelectedIndex)
								{
									this.FirstVisibleIndex++;
									this.UpdateVisibleCount();
								}
							}
						}
					}
				}
			}
			bool result = false;
			if (this.IsDirty)
			{
				// Accept on release: when the selected child's TryNavigate succeeds, this panel's
				// IsDirty is cleared; otherwise it stays.
				if (this.theme.IsUp(ControllerState.Button.MenuAccept, false, true, controller) && this.children.Count > 0)
				{
					this.IsDirty = !this.children[this.SelectedIndex].TryNavigate() && this.IsDirty;
				}
				if (this.theme.IsPressed(ControllerState.Button.MenuBack, false, true, controller) || this.theme.IsPressed(ControllerState.Button.Menu, false, true, controller))
				{
					this.FocusLost?.Invoke(this);
					if (this.IsDirty)
					{
						base.MarkDirty();
					}
				}
				result = true;
			}
			// Every child is updated; when this panel already handled input, a child that also
			// reports handling has its IsDirty cleared.
			for (int i = 0; i < this.children.Count; i++)
			{
				LayoutElement child = this.children[i];
				bool childHandled = child.Update(gameTime, controller);
				if (result && childHandled)
				{
					child.IsDirty = false;
				}
				result |= childHandled;
			}
			if (this.pendingSwap != null)
			{
				lock (this)
				{
					this.pendingSwap?.Invoke();
					this.pendingSwap = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Only arranged panels reset; child spacing returns to zero.
		/// </summary>
		public override void Reset()
		{
			if (this.IsArranged)
			{
				base.Reset();
				foreach (LayoutElement child in base.elements)
				{
					child.Spacing = Vector4.Zero;
				}
			}
		}

		/// <summary>
		/// FocusGained fires whether or not the base call succeeds; the children are tried in order
		/// until one succeeds.
		/// </summary>
		public override bool TryNavigate()
		{
			bool navigated = base.TryNavigate();
			this.FocusGained?.Invoke(this);
			if (!navigated)
			{
				return this.children.Any((LayoutElement child) => child.TryNavigate());
			}
			return true;
		}

		/// <summary>
		/// Ignores the incoming content and builds it from the children's markup instead. Flex
		/// display is added only when no scrollbar length has been set.
		/// </summary>
		public override string BuildMarkup(string content = "", string tag = "div", string style = "")
		{
			content = "";
			foreach (LayoutElement child in this.children)
			{
				content += child.BuildMarkup("", "div", "");
			}
			if (this.scrollbarLength > 0f)
			{
				return base.BuildMarkup(content, tag, style + ";overflow:auto;scrollbar-width:none;flex-direction:" + ((this.Orientation2 == GameEngine.Stacking.Horizontal) ? "row" : "column"));
			}
			return base.BuildMarkup(content, tag, style + ";overflow:auto;display:flex;scrollbar-width:none;flex-direction:" + ((this.Orientation2 == GameEngine.Stacking.Horizontal) ? "row" : "column"));
		}

		/// <summary>
		/// The children list is emptied in place, so the read-only elements view empties with it.
		/// </summary>
		public void ClearChildren()
		{
			this.children.Clear();
			this.Reset();
		}

		public delegate void ContainerCallback(StackPanel panel);
	}
}
