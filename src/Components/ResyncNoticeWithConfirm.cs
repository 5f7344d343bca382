/*
 * Provides a popup screen and the widgets laid out inside it. OptInPanel owns a root StackPanel
 * and builds a layout context from the viewport aspect ratio and the batcher scale. It measures
 * and arranges the tree until it settles, then feeds the active controller into it on each update.
 * It closes when IsDone, a lost controller or the root's IsDirty flag calls for it. ConfirmDialog,
 * Checkbox and NumberSlider are interactive panels, while TextLabel, RichText and ButtonPrompt
 * measure text with the screen fonts, can wrap once to their arranged width, and emit HTML markup.
 */
using System;
using System.Linq;
using GameEngine;
using Contracts;
using Protocols;
using Support;
using Callbacks;
using Statistics;
using Layout;
using Profiles;
using Presentation;
using Components;
using Effects;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Discord;
namespace Components
{
	/// <summary>
	/// Padded panel whose first child is always a MenuPrompt; the two content constructors chain to
	/// the action constructor before adding their own child, so the content always follows the
	/// prompt.
	/// </summary>
	public class ConfirmDialog : StackPanel
	{
		public ConfirmDialog(LayoutElement upperElement, Action onAccept, string? title = null, string? label = null, bool offset = false) : this(onAccept, title, label, offset)
		{
			AddChild(upperElement);
		}

		public ConfirmDialog(string text, Action onAccept, string? title = null, string? label = null, bool offset = false) : this(onAccept, title, label, offset)
		{
			AddChild(new TextLabel(text, offset));
		}

		/// <summary>
		/// Picks one of three behaviours for the prompt: with a title, opening it shows a
		/// confirmation dialog; with only an action, opening it runs the action; with neither, the
		/// prompt cannot be navigated to.
		/// </summary>
		public ConfirmDialog(Action act, string? title = null, string? label = null, bool offset = false)
		{
			Padding = new Microsoft.Xna.Framework.Vector4(DefaultPadding);
			EnabledColor = MenuFactory2.PanelColor;
			MenuPrompt lk;
			AddChild(lk = new MenuPrompt(true));
			if (title != null)
			{
				lk.Opened = delegate
				{
					// Passes label (or the localized warning title) where ShowAutoUploadOptIn
					// passes its title, and title where that method passes its body text;
					// rejecting does nothing, and act runs only on accept.
					MenuFactory2.CreateConfirmDialog(((label == null) ? Strings.GetText(Strings.Instance.WarningTitle) : label)!, title, act, delegate { }, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
					lk.MarkDirty();
				};
				return;
			}
			// Marks the prompt dirty before running the action, so the action sees the prompt
			// already marked.
			if (act != null)
			{
				lk.Opened = delegate
				{
					lk.MarkDirty();
					act();
				};
				return;
			}
			lk.EnableNavigation = false;
		}

		/// <summary>
		/// Draws one L-shaped bracket from two strokes of length |hor| and |vert|, with the signs
		/// giving the direction. Example at q=(0,0), hor=vert=0.01, thickness c: the corner becomes
		/// (-0.01+c/2, -0.01+c/2), the horizontal stroke runs x=-0.01..0 and the vertical stroke
		/// y=-0.01..0, both inside the padding band.
		/// </summary>
		private void DrawCorner(OverlayRenderer pp, Microsoft.Xna.Framework.Vector2 q, float hor, float vert)
		{
			q.X -= hor;
			q.Y -= vert;

			q.X += (hor > 0 ? CornerThickness / 2 : -CornerThickness / 2);
			q.Y += (vert > 0 ? CornerThickness / 2 : -CornerThickness / 2);

			var position = q;
			position.X -= (hor > 0 ? CornerThickness / 2 : -CornerThickness / 2);

			var end = position;
			end.X += hor;

			pp.DrawLine(end, position, CornerThickness, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White);

			position = q;
			position.Y -= (vert > 0 ? CornerThickness / 2 : -CornerThickness / 2);

			end = position;
			end.Y += vert;

			pp.DrawLine(end, position, CornerThickness, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White);
		}

		public override void Draw(OverlayRenderer p, Microsoft.Xna.Framework.GameTime t, Microsoft.Xna.Framework.Vector2 q, float s)
		{
			base.Draw(p, t, q, s);
			// Brackets appear only while the parent's IsDirty flag is set and this dialog is the
			// parent StackPanel's selected element.
			if (!Parent.IsDirty) return;
			if ((Parent as StackPanel)?.SelectedElement != this) return;

			// Each corner is offset by its own padding side (X left, Y top, Z right, W bottom);
			// negated values point the strokes back toward the element from the right and bottom
			// edges.
			DrawCorner(p, q, Padding.X, Padding.Y);

			var w = q;
			w.X += ArrangedSize.X;
			DrawCorner(p, w, -Padding.Z, Padding.Y);

			var h = q;
			h.Y += ArrangedSize.Y;
			DrawCorner(p, h, Padding.X, -Padding.W);

			DrawCorner(p, q + ArrangedSize, -Padding.Z, -Padding.W);
		}

		/// <summary>
		/// Stroke width, in the same layout units as the padding.
		/// </summary>
		static float CornerThickness = 1 / 270f;
		public static float DefaultPadding = 1 / 108f;
	}
}
namespace Profiles
{
	/// <summary>
	/// Popup screen that hosts one layout tree and drives its layout, drawing and input.
	/// </summary>
	public class OptInPanel : IScreen
	{
		/// <summary>
		/// Passes the shared placeholder controller, which Initialize swaps for the controller of
		/// an OptInPanel already on screen.
		/// </summary>
		public OptInPanel(LayoutElement frame) : this(frame, placeholderController)
		{

		}

		public OptInPanel(LayoutElement frame, Controller? actPanel) : this()
		{
			Root.AddChild(frame);
			this.ActiveInput = actPanel;
		}

		/// <summary>
		/// Number of Update calls after which input starts being processed; layout still runs
		/// during this count.
		/// </summary>
		private int warmupFrames = 15;

		public static void ShowChineseHealthInfo()
		{
			MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.ChineseHealthInfoTitle)!, Strings.GetText(Strings.Instance.ChineseHealthInfo)!, delegate { }, true);
		}

		/// <summary>
		/// Accepting writes the text "optin" to OptIn.txt in the game's file storage; rejecting
		/// writes nothing.
		/// </summary>
		public static void ShowAutoUploadOptIn()
		{
			MenuFactory2.CreateConfirmDialog(Strings.GetText(Strings.Instance.AutoUploadOptInTitle)!, Strings.GetText(Strings.Instance.AutoUploadOptInText)!, () => GameApp.FileStorage.WriteText("OptIn.txt", "optin"), delegate { }, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
		}

		public bool AutoClose = true;

		protected StackPanel Root = new StackPanel();

		private Microsoft.Xna.Framework.Vector2 drawOffset = Microsoft.Xna.Framework.Vector2.Zero;

		private float lastScale;

		private LayoutElement.LayoutContext? layoutContext;

		private Queue<LayoutElement>? traversalQueue;

		/// <summary>
		/// Root has no padding or margin, spans both axes and is anchored top-left; it is its own
		/// OwnerNode.
		/// </summary>
		protected OptInPanel()
		{
			Root.Padding = Microsoft.Xna.Framework.Vector4.Zero;
			Root.Margin = Microsoft.Xna.Framework.Vector4.Zero;
			Root.Orientation = AxisMatch.Horizontal | AxisMatch.Vertical;
			Root.Alignment = Align.Left | Align.Up;

			Root.OwnerNode = Root;

			IsPopup = true;
		}

		protected void AddChild(LayoutElement f)
		{
			Root.AddChild(f);
		}


		public override void Initialize()
		{
			base.Initialize();
			SetBlocking(false);
			// When input is not allowed, the screen runs without a controller.
			if (!GameContext.GetAllowInput())
			{
				ActiveInput = null;
			}
			var pan = ScreenManager.GetScreen() as OptInPanel;
			// Only the placeholder is replaced; an explicit controller or null passed to the
			// constructor is kept.
			if (ActiveInput == placeholderController && pan != null)
			{
				ActiveInput = pan.ActiveInput;
			}
			if (ActiveInput != null)
			{
				// An untouched controller is dropped, and Initialize returns before subscribing to
				// its Disconnected event.
				if (!ControllerManager.IsTouched(ActiveInput))
				{
					ActiveInput = null;
					return;
				}
				// Paired with the unsubscribe in Unload.
				ActiveInput.Disconnected += OnControllerDisconnected;
			}
		}

		/// <summary>
		/// Drops the layout so the next Update rebuilds it with no input; with KeepOpen the screen
		/// closes on that Update instead.
		/// </summary>
		void OnControllerDisconnected(Controller p)
		{
			layoutContext = null;
			ActiveInput = null;
			if (KeepOpen)
			{
				IsDone = true;
			}
		}

		/// <summary>
		/// Forces a full re-measure and a new layout context on the next Update or UpdateFrame.
		/// </summary>
		public void ResetFrame()
		{
			Root.Reset();
			layoutContext = null;
		}

		/// <summary>
		/// Measures and arranges Root only when it is not already arranged; the context is built
		/// once and reused until something clears it.
		/// </summary>
		public void UpdateFrame()
		{
			if (!Root.IsArranged)
			{
				if (!layoutContext.HasValue)
				{
					var grap = GameContext.GetCurrent().GetViewManager();
					// Available size is (width/height, 1) divided by the batcher scale; a
					// 1920x1080 viewport at scale 2 gives about (0.889, 0.5).
					var multi = (float)grap.ViewportWidth / (float)grap.ViewportHeight;
					var pafr = new LayoutElement.LayoutContext(new Microsoft.Xna.Framework.Vector2(multi, 1) / grap.Batcher.Scale);
					pafr.Input = ActiveInput;
					layoutContext = pafr;
					lastScale = grap.Batcher.Scale;
				}
				layoutContext.Value.CollectAlignGroups(Root);
			}
			// Repeats because an AutoWidth text element wraps its text and calls Reset during its
			// first horizontal arrange; the next pass measures the wrapped text, and its wrapped
			// flag stops further resets.
			while (!Root.IsArranged)
			{
				Root.EnsureMeasured(layoutContext.Value);
				Root.ArrangeHorizontal(layoutContext.Value.AvailableSize.X);
				Root.ArrangeVertical(layoutContext.Value.AvailableSize.Y);
			}
		}

		/// <summary>
		/// When set, losing or disabling the controller closes the screen instead of continuing
		/// without input.
		/// </summary>
		public bool KeepOpen;

		/// <summary>
		/// Set, also from another thread, when the work the panel waits for is over; the panel
		/// closes on its next update.
		/// </summary>
		public volatile bool IsDone;
		public Action? OnClosed;
		/// <summary>
		/// Sentinel meaning "inherit the controller of the current OptInPanel"; compared by
		/// reference in Initialize.
		/// </summary>
		private static Controller placeholderController = new GamePadController(-1, -1);
		public Controller? ActiveInput;
		/// <summary>
		/// Enables the per-update pass that keeps at most one non-empty container with IsDirty set.
		/// </summary>
		public bool TraverseChildren;

		public override void Draw(Microsoft.Xna.Framework.Graphics.RenderTarget2D? t, BlueprintRenderer p, Microsoft.Xna.Framework.GameTime q)
		{
			if (!Root.IsArranged)
			{
				// Before the first Update there is no context and nothing is drawn.
				if (layoutContext.HasValue)
				{
					UpdateFrame();
				}
				else
				{
					return;
				}
			}
			// A scale change discards the layout and skips this frame; Update rebuilds it at the
			// new scale.
			if (p.Batcher.Scale != lastScale)
			{
				lastScale = p.Batcher.Scale;
				layoutContext = null;
				Root.Reset();
				return;
			}
			var pun = p.Batcher;
			// Clears the overlay, draws Root faded by FadeAlpha, and presents the overlay onto
			// target t.
			p.Batcher.ClearOverlay();
			pun.DrawOverlayTarget(null, null);
			Root.Draw(pun, q, drawOffset, FadeAlpha);
			pun.EndBatch();
			p.Batcher.PresentOverlay(t);
		}

        
		public override void Update(Microsoft.Xna.Framework.GameTime t)
		{
			if (IsDone)
			{
				ExitScreen();
				return;
			}
			// A disabled controller either closes the screen (KeepOpen) or is dropped, and the
			// layout is rebuilt for no input.
			if (ActiveInput != null && !ActiveInput.IsEnabled())
			{
				if (KeepOpen)
				{
					ExitScreen();
					return;
				}
				else
				{
					ActiveInput = null;
					layoutContext = null;
				}
			}
			if (layoutContext == null)
			{
				var grap = GameContext.GetCurrent().GetViewManager();
				var multi = (float)grap.ViewportWidth / (float)grap.ViewportHeight;
				var pafr = new LayoutElement.LayoutContext(new Microsoft.Xna.Framework.Vector2(multi, 1) / grap.Batcher.Scale);
				pafr.Input = ActiveInput;
				layoutContext = pafr;
			}
			UpdateFrame();
			// During warm-up, neither base.Update nor Root.Update runs, so no input reaches the
			// tree.
			if (warmupFrames > 0)
			{
				--warmupFrames;
				return;
			}
			base.Update(t);
			Root.Update(t, ActiveInput);
			// Breadth-first walk over the tree; elements that are neither SwitchGroup nor
			// ContainerBase are dropped without descending. The reused queue is always empty when
			// the loop ends.
			if (TraverseChildren)
			{
				var killed = false;
				var le = traversalQueue = traversalQueue ?? new Queue<LayoutElement>();
				le.Enqueue(Root);
				while (le.Count > 0)
				{
					var quy = le.Dequeue();
					if (quy is SwitchGroup muy)
					{
						// For a SwitchGroup, only the element its GetHorizontalSpace returns is
						// queued, not its own children.
						le.Enqueue(muy.GetHorizontalSpace());
						continue;
					}
					if (quy is ContainerBase ljy)
					{
						foreach (var fry in ljy.elements)
						{
							le.Enqueue(fry);
						}
						if (quy.IsDirty)
						{
							// The first non-empty container found with IsDirty set keeps the flag;
							// every later one, and any empty one, has it cleared.
							if (killed || ljy.elements.Count == 0)
							{
								quy.IsDirty = false;
							}
							else
							{
								killed = true;
							}
						}
						continue;
					}
				}
				// If no container kept the flag, selection is reset and navigation is tried again.
				if (!killed)
				{
					ClearSelection();
				}
			}
			// Root's IsDirty flag after the update resets the selection and, with AutoClose
			// (default true), closes the screen.
			if (Root.IsDirty)
			{
				ClearSelection();
				if (AutoClose)
				{
					ExitScreen();
				}
			}
			// Runs again because the update or ClearSelection may have reset parts of the layout.
			UpdateFrame();
		}

		public override void Unload()
		{
			base.Unload();
			// OnClosed fires on unload, whatever caused the close.
			OnClosed?.Invoke();
			if (ActiveInput != null)
			{
				ActiveInput.Disconnected -= OnControllerDisconnected;
			}
		}
		/// <summary>
		/// If Root itself is not IsDirty, clears the flag on the first element with IsDirty set in
		/// breadth-first order, then stops; in either case it ends with Root.TryNavigate.
		/// </summary>
		public void ClearSelection()
		{
			if (!Root.IsDirty)
			{
				var io = new Queue<LayoutElement>();
				io.Enqueue(Root);
				while (io.Count > 0)
				{
					var ko = io.Dequeue();
					if (ko.IsDirty)
					{
						ko.IsDirty = false;
						break;
					}
					// Descent continues only through elements that ObjectLookup.TryCast accepts as
					// StackPanel.
					if (ObjectLookup.TryCast(ko, out StackPanel a))
					{
						foreach (var sp in a.elements)
						{
							io.Enqueue(sp);
						}
					}
				}
			}

			Root.TryNavigate();
		}
	}
}
namespace Components
{
	internal class PlaceholderPanel : StackPanel
	{
		public PlaceholderPanel(string me_cop)
		{

		}
	}

	/// <summary>
	/// Horizontal row with a drawn bar that takes the remaining width and a right-aligned number
	/// label; its value changes by steps of 5 or by typed digits.
	/// </summary>
	public class NumberSlider : StackPanel
	{
		private SliderBar bar;
		private TextLabel valueLabel;
		private int digits;
		public Action<int>? ValueChanged;
		private int typedValue;

		public NumberSlider(int value, int max = 100)
		{
			// Label width is fixed by the digit count of max: max 100 gives 3, so value 5 shows as
			// "  5".
			digits = max.ToString().Count();
			bar = new SliderBar
			{
				Value = value,
				MaxValue = max,
				Alignment = Align.Left | Align.CenterV,
				Orientation = AxisMatch.Horizontal
			};
			valueLabel = new TextLabel(value.ToString().PadLeft(digits, ' '), false)
			{
				Alignment = Align.Right | Align.CenterV,
				Orientation = AxisMatch.None,
				Padding =
				{
					X = 0.0111f,
				}
			};
			Padding.X = Padding.Z = 0.0111f;
			Orientation2 = Stacking.Horizontal;
			AddChild(bar);
			AddChild(valueLabel);
		}

		public override string GetLabel()
		{
			return bar.GetLabel();
		}

		public override bool ArrangeHorizontal(float i)
		{
			if (base.ArrangeHorizontal(i))
			{
				// Subtracts this panel's padding and margin overhead and the label's space from
				// the width given to the bar. The casts reach LayoutElement.GetHorizontalSpace,
				// because TextLabel hides it with a method that switches the font.
				i -= ((LayoutElement)this).GetHorizontalSpace() - ArrangedSize.X;
				i -= ((LayoutElement)valueLabel).GetHorizontalSpace();
				bar.ArrangeHorizontal(i);
				return true;
			}
			return false;
		}
		public override Microsoft.Xna.Framework.Vector2 Measure(LayoutElement.LayoutContext frame)
		{
			return base.Measure(frame);
		}

		public override bool Update(Microsoft.Xna.Framework.GameTime t, Controller p)
		{
			base.Update(t, p);
			// Input is handled only while the owner node's IsDirty flag is set and its selected
			// element is FocusRoot.
			if (OwnerNode.IsDirty)
			{
				if (OwnerNode.SelectedElement == FocusRoot)
				{
					if (theme.IsHeld(ControllerState.Button.MenuLeft, false, p) && bar.Value > 0)
					{
						// Each Update in which MenuLeft counts as held lowers the value by 5,
						// never below 0.
						bar.Value = Math.Max(bar.Value - 5, 0);
						valueLabel.ReplaceText(bar.Value.ToString().PadLeft(digits));
						// Arrow steps restart digit entry, so the next typed digit begins a new
						// number.
						typedValue = 0;
						ValueChanged?.Invoke(bar.Value);
					}
					else if (theme.IsHeld(ControllerState.Button.MenuRight, false, p) && bar.Value < bar.MaxValue)
					{
						bar.Value = Math.Min(bar.Value + 5, bar.MaxValue);
						valueLabel.ReplaceText(bar.Value.ToString().PadLeft(digits));
						typedValue = 0;
						ValueChanged?.Invoke(bar.Value);
					}
					else if (p is KeyboardController && p.IsConnected())
					{
						var ky = theme.FrameTimer.JustPressedKeys();
						var typed = -1;
						// If several digit keys were pressed at once, the lowest digit wins,
						// because the checks run from D0 upward.
						if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D0))
						{
							typed = 0;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D1))
						{
							typed = 1;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D2))
						{
							typed = 2;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D3))
						{
							typed = 3;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D4))
						{
							typed = 4;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D5))
						{
							typed = 5;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D6))
						{
							typed = 6;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D7))
						{
							typed = 7;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D8))
						{
							typed = 8;
						}
						else if (ky.Contains(Microsoft.Xna.Framework.Input.Keys.D9))
						{
							typed = 9;
						}
						if (typed >= 0)
						{
							// Appends the digit while typedValue*10 stays within MaxValue,
							// otherwise starts over. With max 100: 1,0,0 gives 100; 1,0,1 gives
							// 101, which is shown clamped to 100; 4,2,7 gives 42, then 7.
							if (typedValue * 10 <= bar.MaxValue)
							{
								typedValue = typedValue * 10 + typed;
							}
							else
							{
								typedValue = typed;
							}
							bar.Value = Math.Min(typedValue, bar.MaxValue);
							valueLabel.ReplaceText(bar.Value.ToString().PadLeft(digits));
							ValueChanged?.Invoke(bar.Value);
						}
					}
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Bar element with zero measured width; its width comes entirely from the parent's
		/// ArrangeHorizontal.
		/// </summary>
		class SliderBar : LayoutElement
		{
			public override Microsoft.Xna.Framework.Vector2 Measure(LayoutElement.LayoutContext frame)
			{
				return new Microsoft.Xna.Framework.Vector2(0, 0.015f);
			}

			public override void ArrangeVertical(float q)
			{
                base.ArrangeVertical(q);
            }
			public override void Draw(OverlayRenderer p, Microsoft.Xna.Framework.GameTime t, Microsoft.Xna.Framework.Vector2 q, float s)
			{
				// Draws the track across the vertical middle of the arranged box.
				var pn = q;
				pn.Y += ArrangedSize.Y / 2;
				var p1 = pn;
				p1.X += ArrangedSize.X;
				p.DrawLine(pn, p1, LineThickness, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White * s);

                pn = q;
				// Draws the marker at Value/MaxValue of the width, spanning the full height: width
				// 0.4, value 25, max 100 places it 0.1 from the left.
				pn.X += ArrangedSize.X * ((float)Value / (float)MaxValue);
				p1 = pn;
				pn.Y += ArrangedSize.Y;
				p.DrawLine(pn, p1, LineThickness, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White * s);
			}

			public override string GetLabel()
			{
				return Value.ToString();
			}

			public override void SetLabel(string q)
			{
				if (int.TryParse(q, out int i))
				{
					Value = i;
				}
			}

			static float LineThickness = 0.004f;

			public override string BuildMarkup(string id = "", string tagName = "div", string style = "")
			{
				// Swaps the base tag's "<input" for an opening that carries the range attributes;
				// the trailing space keeps the base attributes separated.
				id = $"<input type=\"range\" max={MaxValue} min=0 value={Value} ";
				return base.BuildMarkup("", "input", style).Replace("<input", id);
			}

			public int Value = 0;
			public int MaxValue = 0;
        }
	}
}
namespace Profiles
{
	/// <summary>
	/// Text showing a prompt string with controller buttons, rebuilt for whichever controller the
	/// layout context carries.
	/// </summary>
	public class ButtonPrompt : LayoutElement, IStatisticsFlags
	{
		bool autoWidth = false;
		bool wrapped = false;
		public bool IsFixed = false;
		Pair<string, ControllerState.Button[]> prompt;
		bool useAltFont;
		ShapeTimeline text;
		double measuredAt;
		Controller? lastController = null;

		public bool AutoWidth
		{
			get { return autoWidth; }
			set { autoWidth = value; }
		}

		public float FontScale
		{
			get { return fontScale; }
			set { fontScale = value; }
		}

		float fontScale = 1;

		public ButtonPrompt(string q, params ControllerState.Button[] buttons) : this(q, buttons, false)
		{

		}

		public ButtonPrompt(string q, ControllerState.Button[] r, bool bs = false)
		{
			prompt = PairFactory.Create<string, ControllerState.Button[]>(q, r);
			useAltFont = bs;
		}

		private Microsoft.Xna.Framework.Graphics.SpriteFont GetFont()
		{
			if (useAltFont == false)
			{
				return GameContext.GetCurrent().GetScreenManager().Font();
			}
			return GameContext.GetCurrent().GetScreenManager().MonoFont();
		}
		public override Microsoft.Xna.Framework.Vector2 Measure(LayoutElement.LayoutContext frame)
		{
			// Returns zero until the first AutoWidth wrap, so the parent decides the width; also
			// zero when no font is available.
			if ((AutoWidth && !wrapped) || GetFont() == null)
			{
				return Microsoft.Xna.Framework.Vector2.Zero;
			}

			if (frame.Input == null)
			{
				// Without a controller, the prompt is built with fallback button text.
				text = Strings.BuildPromptWithFallback(prompt.First, prompt.Second);
			}
			else
			{
				text = Strings.BuildPromptForGroup(prompt.First, frame.Input, prompt.Second);
			}
			// Remembers which controller and which world time the text was built for, so Update
			// can tell when it is stale.
			lastController = frame.Input;
			measuredAt = GameContext.GetCurrent().GetWorldState().elapsedMilliseconds;

			return LanguageExtensions.MeasureText(GetFont(), text.Name()) * LayoutElement.MinimumStep * FontScale;
		}

		public override bool Update(Microsoft.Xna.Framework.GameTime t, Controller p)
		{
			double num = GameContext.GetCurrent().GetWorldState().elapsedMilliseconds;
			// Calls Reset when the prompt was built with no controller and world time has moved
			// on, or when the updating controller differs from the one it was built for.
			if (lastController == null && num > measuredAt)
			{
				Reset();
			}
			else if (lastController != p)
			{
				Reset();
			}
			return base.Update(t, p);
		}

		public override bool ArrangeHorizontal(float i)
		{
			var ki = base.ArrangeHorizontal(i);
			// Wraps once to the width the base arrangement gave, then calls Reset so the next
			// measure pass uses the wrapped text.
			if (!wrapped && AutoWidth)
			{
				wrapped = true;
				text.Name(OverlayRenderer.WrapWords(text.Name(), GetFont(), MinimumStep * FontScale, ArrangedSize));
				Reset();
				return true;
			}
			return ki;
		}

		public override void Draw(OverlayRenderer p, Microsoft.Xna.Framework.GameTime t, Microsoft.Xna.Framework.Vector2 q, float s)
		{
			p.DrawRichText2D(text.Name(), text.GetShapesAt(t), q, Microsoft.Xna.Framework.Vector2.Zero, GetFont(), LayoutElement.MinimumStep * FontScale, Microsoft.Xna.Framework.Color.White * s, Axis.Option0);
		}
	}
	/// <summary>
	/// Text backed by a ShapeTimeline, drawn with its animated shapes at the current game time.
	/// </summary>
	public class RichText : LayoutElement, IStatisticsFlags
	{
		bool autoWidth = false;
		bool wrapped = false;
		public bool IsFixed = false;
		bool useAltFont;
		protected ShapeTimeline Text;
		public bool AutoWidth
		{
			get { return autoWidth; }
			set { autoWidth = value; }
		}

		public float FontScale
		{
			get { return fontScale; }
			set { fontScale = value; }
		}

		float fontScale = 1;
		public RichText(ShapeTimeline q, bool nl = false)
		{
			Text = q;
			useAltFont = nl;
		}
		private Microsoft.Xna.Framework.Graphics.SpriteFont GetFont()
		{
			if (useAltFont == false)
			{
				return GameContext.GetCurrent().GetScreenManager().Font();
			}
			return GameContext.GetCurrent().GetScreenManager().MonoFont();
		}
		public override Microsoft.Xna.Framework.Vector2 Measure(LayoutElement.LayoutContext frame)
		{
			if ((AutoWidth && !wrapped) || GetFont() == null)
			{
				return Microsoft.Xna.Framework.Vector2.Zero;
			}
			return LanguageExtensions.MeasureText(GetFont(), Text.Name()) * LayoutElement.MinimumStep  * FontScale;
		}

		public override bool ArrangeHorizontal(float i)
		{
			var ki = base.ArrangeHorizontal(i);
			if (!wrapped && AutoWidth)
			{
				wrapped = true;
				Text.Name(OverlayRenderer.WrapWords(Text.Name(), GetFont(), MinimumStep * FontScale, ArrangedSize));
				Reset();
				return true;
			}
			return ki;
		}

		public override void Draw(OverlayRenderer p, Microsoft.Xna.Framework.GameTime t, Microsoft.Xna.Framework.Vector2 q, float s)
		{
			p.DrawRichText2D(Text.Name(), Text.GetShapesAt(t), q, Microsoft.Xna.Framework.Vector2.Zero, GetFont(), LayoutElement.MinimumStep * FontScale, Microsoft.Xna.Framework.Color.White * s, Axis.Option0);
		}

		public void SetText(string s)
		{
			// Plain text with no animations; Reset forces a re-measure.
			Text = new ShapeTimeline(s, new List<SpriteAnimation>());
			Reset();
		}

		/// <summary>
		/// Pass ft=false to replace the content without forcing a re-layout.
		/// </summary>
		public void SetContent(ShapeTimeline t, bool ft = true)
		{
			Text = t;
			if (ft)
				Reset();
		}

		public override string BuildMarkup(string id = "", string tagName = "div", string style = "")
		{
			var str = Text.Name();
			var str2 = "";
			while (true)
			{
				// Scans for the five private-use characters U+E000 to U+E004 and replaces each
				// with a sized placeholder image, keeping the text in between.
				var ind = str.IndexOfAny(new char[] { '\uE000', '\uE001', '\uE002', '\uE003', '\uE004' });
				if (ind < 0)
				{
					str2 += str;
					break;
				}

				var chr = str[ind];
				// Glyph size in pixels for a 1080-pixel-high screen: measured size times
				// MinimumStep times 1080.
				var size = LanguageExtensions.MeasureText(GetFont(), chr.ToString()) * 1080 * LayoutElement.MinimumStep;

				if (ind > 0)
				{
					str2 += str.Substring(0, ind);
				}

				str2 += $"<img style='width:{size.X}px;height:{size.Y}px;background-color:lightgreen;float:left'></img>";


				// A matched character at the end of the string ends the scan, since nothing
				// follows it.
				if (ind + 1 == str.Length)
				{
					break;
				}
				else
				{
					str = str.Substring(ind + 1);
				}
			}
			str2 += "<div></div>";
			// Font size is the pixel height of the sample "Abg" on the same 1080-pixel scale.
			var i = LanguageExtensions.MeasureText(GetFont(), "Abg").Y * LayoutElement.MinimumStep * 1080;
			return base.BuildMarkup(str2, "pre", ";color:white;font-family: m6x11ed;font-size:" + i + "px");
		}
	}

	/// <summary>
	/// Single-string label drawn in TextColor; its font is taken from the screen manager when the
	/// label is created.
	/// </summary>
	public class TextLabel : LayoutElement, IStatisticsFlags
	{
		bool autoWidth = false;
		protected string Text = "";
		SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
		float fontScale = 1;
		bool wrapped;
		Microsoft.Xna.Framework.Color textColor = Microsoft.Xna.Framework.Color.White;

		static TextLabel()
		{
			// Exposes AutoWidth to UiParser; the target element must implement IStatisticsFlags.
			UiParser.RegisterProperty("AutoWidth", delegate (LayoutElement element, object value)
			{
				(element as IStatisticsFlags)!.AutoWidth = (bool)value;
			}, UiParser.PropertyType.Bool);
			// On a StackPanel, FontScale applies to each direct child that implements
			// IStatisticsFlags rather than to the panel; on any other element it applies to the
			// element itself.
			UiParser.RegisterProperty("FontScale", delegate (LayoutElement f, object obj)
			{
				if (ObjectLookup.TryCast(f, out StackPanel panel))
				{
					foreach (var abm in panel.elements)
					{
						if (abm is IStatisticsFlags xi)
						{
							xi.FontScale = (float)obj;
						}
					}
				}
				else
				{
					(f as IStatisticsFlags)!.FontScale = (float)obj;
				}
			}, UiParser.PropertyType.Float);
		}

		public TextLabel(string q, bool nl = false)
		{
			Text = q;
			Padding = Microsoft.Xna.Framework.Vector4.Zero;
			Margin = Microsoft.Xna.Framework.Vector4.Zero;
			Color = Microsoft.Xna.Framework.Color.Transparent;
			if (nl)
				font = GameContext.GetCurrent().GetScreenManager().MonoFont();
		}

		/// <summary>
		/// Hides LayoutElement.GetHorizontalSpace. Through a TextLabel reference it switches to the
		/// mono font and returns nothing; through a LayoutElement reference the base member runs.
		/// </summary>
		public new void GetHorizontalSpace()
		{
			font = GameContext.GetCurrent().GetScreenManager().MonoFont();
		}

		/// <summary>
		/// Swaps the string only; no Reset is called, so the measured size is not redone here.
		/// </summary>
		public void ReplaceText(string s)
		{
			Text = s;
		}
		public TextLabel(string q, Microsoft.Xna.Framework.Vector4 r, Microsoft.Xna.Framework.Vector4 s)
		{
			Text = q;
			Padding = r;
			Margin = s;
			Color = Microsoft.Xna.Framework.Color.Transparent;
		}

		public TextLabel(string q, Microsoft.Xna.Framework.Vector4 r, Microsoft.Xna.Framework.Vector4 s, Microsoft.Xna.Framework.Color t)
		{
			Text = q;
			Padding = r;
			Margin = s;
			Color = t;
		}

		public bool AutoWidth
		{
			get { return autoWidth; }
			set { autoWidth = value; }
		}

		public float FontScale
		{
			get { return fontScale; }
			set { fontScale = value; }
		}

		public Microsoft.Xna.Framework.Color TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}
		public override Microsoft.Xna.Framework.Vector2 Measure(LayoutElement.LayoutContext frame)
		{
			// Zero until the first wrap under AutoWidth, so the parent sets the width used for
			// wrapping.
			if (AutoWidth && !wrapped)
			{
				return Microsoft.Xna.Framework.Vector2.Zero;
			}
			return LanguageExtensions.MeasureText(font, Text) * MinimumStep  * FontScale;
		}

		public override bool ArrangeHorizontal(float i)
		{
			var ki = base.ArrangeHorizontal(i);
			if (!wrapped && AutoWidth)
			{
				wrapped = true;
				// Wraps the text once to the arranged width; Reset makes the next measure pass use
				// the wrapped string.
				Text = OverlayRenderer.WrapWords(Text, font, MinimumStep * FontScale, ArrangedSize);
				Reset();
				return true;
			}
			return ki;
		}

		public override string BuildMarkup(string id = "", string tagName = "div", string style = "")
		{
			// Pixel font size for markup on a 1080-pixel-high screen, including FontScale.
			var i = LanguageExtensions.MeasureText(font, "Abg").Y * MinimumStep * FontScale * 1080;
			return base.BuildMarkup(Text, "pre", $";color:white;font-family: m6x11ed;font-size:{i}px");
		}

		public override void Draw(OverlayRenderer p, Microsoft.Xna.Framework.GameTime t, Microsoft.Xna.Framework.Vector2 q, float s)
		{
			p.DrawStringAlignedColored(Text, q, Microsoft.Xna.Framework.Vector2.Zero, font, MinimumStep * FontScale, TextColor * s, Axis.Option0);
		}

		public override string GetLabel()
		{
			return Text;
		}

		public override void SetLabel(string q)
		{
			Text = q;
		}
	}
}
namespace Game.Terrain
{
	/// <summary>
	/// ConfirmDialog with an empty action, so its leading MenuPrompt only marks itself when opened;
	/// content sits left and the mark right.
	/// </summary>
	public class Checkbox : ConfirmDialog
	{
		private TextLabel checkLabel;

		private LayoutElement content;

		public Action<bool>? Toggled;

		protected bool Checked = true;

		public bool IsReadOnly = false;

		private string checkedSymbol = "✓";

		private string uncheckedSymbol = "×";

		public Checkbox(string label, bool isChecked, string checkedMark = "✓", string uncheckedMark = "×") : this(new TextLabel(label, false), isChecked, checkedMark, uncheckedMark)
		{
		}

		public Checkbox(LayoutElement label, bool isChecked, string checkedMark = "✓", string uncheckedMark = "×") : base(delegate { })
		{
			checkedSymbol = checkedMark;
			uncheckedSymbol = uncheckedMark;
			EnableNavigation = true;
			Checked = isChecked;
			content = label;
			content.Alignment = Align.Left | Align.CenterV;
			content.Orientation = AxisMatch.Horizontal;
			// The mark is chosen from the initial state; SetChecked keeps it in step afterwards.
			checkLabel = new TextLabel(isChecked ? checkedSymbol : uncheckedSymbol, false);
			checkLabel.Alignment = Align.Right | Align.CenterV;
			checkLabel.Orientation = AxisMatch.None;
			checkLabel.Padding.X = 0.0111f;
			Padding.X = 0.0111f;
			Padding.Z = 0.0111f;
			Orientation2 = Stacking.Horizontal;
			base.AddChild(content);
			base.AddChild(checkLabel);
		}

		/// <summary>
		/// Returns "True" or "False", the strings SetLabel parses back.
		/// </summary>
		public override string GetLabel()
		{
			if (!Checked)
			{
				return "False";
			}
			return "True";
		}

		protected void SetChecked(bool b)
		{
			Checked = b;
			checkLabel.ReplaceText(b ? checkedSymbol : uncheckedSymbol);
		}

		public override void SetLabel(string q)
		{
			Boolean w = Checked;
			Boolean.TryParse(q.ToLower(), out w);
			SetChecked(w);
		}

		public override bool ArrangeHorizontal(float i)
		{
			if (base.ArrangeHorizontal(i))
			{
				// Gives the content whatever width remains after this panel's padding overhead and
				// the mark label's space, as NumberSlider does for its bar.
				i -= ((LayoutElement)this).GetHorizontalSpace() - ArrangedSize.X;
				i -= ((LayoutElement)checkLabel).GetHorizontalSpace();
				content.ArrangeHorizontal(i);
				return true;
			}
			return false;
		}

		public override bool Update(Microsoft.Xna.Framework.GameTime t, Controller p)
		{
			// When IsDirty is set, the click is consumed and true is returned without calling
			// base.Update for that frame.
			if (IsDirty)
			{
				((LayoutElement)this).MarkDirty();
				// A read-only box consumes the click but keeps its state and raises no Toggled.
				if (IsReadOnly)
				{
					return true;
				}
				// Flips the state, updates the mark, then reports the new value through Toggled.
				SetChecked(!Checked);
				Toggled?.Invoke(Checked);
				return true;
			}
			base.Update(t, p);
			return false;
		}
	}
}
