/*
 * Builds the game's overlay UI pieces: controller-prompt button bars, list, confirm and info
 * dialogs, wrapped text blocks, toggle items, radial emoji menus and a grouped worker list. Most
 * builders chain NodeBuilder.CreateStyled or Create with WithStyle calls to nest elements. They
 * then either return the StackPanel or wrap it in an OptInPanel and add it to the current renderer
 * through GameContext. The dialog builders reuse the button-bar builders at the top of the class,
 * and the list dialogs hide a parent panel and re-add it when the dialog closes. The emoji code
 * picks one of the static eight-entry name arrays through SelectEmojiNames, whose index lines up
 * with EmojiKeys, and its update callbacks poll the worker's controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Contracts;
using Discord;
using Effects;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Support;
using Components;

namespace Statistics {

	/// <summary>
	/// Builds common menu elements, dialogs and emoji pickers.
	/// </summary>
	public static class MenuFactory2 {

		/// <summary>
		/// Builds a button bar with an accept and a reject prompt.
		/// </summary>
		public static StackPanel BuildAcceptRejectMenu(Strings.Instance accept = Strings.Instance.BtnAccept, Strings.Instance reject = Strings.Instance.BtnReject) {
			// All four button bars share this three-level shape: an outer node given BorderWidth
			// padding, OverlayColor and left, vertically centered alignment; a toggle row holding
			// a WorkerPortrait; and an inner horizontal stack of prompts aligned right. Only the
			// prompt list differs between them.
			NodeBuilder root = NodeBuilder.CreateStyled(new Vector4(BorderWidth), null, OverlayColor, null, null, null, Align.Left | Align.CenterV, AxisMatch.Horizontal, null, null);
			NodeBuilder row = NodeBuilder.CreateToggle().WithStyle(new WorkerPortrait(), null, null, null, null, null, null, null, null);
			// Each prompt pairs localized text with the controller button it answers to: accept
			// text with MenuAccept, reject text with MenuBack. Both get a BorderWidth margin in
			// the third component, so adjacent prompts are spaced apart.
			StackPanel buttons = (StackPanel)NodeBuilder.Create()
				.WithStyle(new Profiles.ButtonPrompt(Strings.GetText(accept), new ControllerState.Button[] { ControllerState.Button.MenuAccept }), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null)
				.WithStyle(new Profiles.ButtonPrompt(Strings.GetText(reject), new ControllerState.Button[] { ControllerState.Button.MenuBack }), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null);
			// The prompt stack becomes a child of the toggle row with horizontal stacking. The row
			// then becomes the single child of the outer node, which is what the method returns.
			StackPanel content = (StackPanel)row.WithStyle(buttons, null, null, null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, Stacking.Horizontal, null, null, null);
			return (StackPanel)root.WithStyle(content, null, null, null, null, null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Builds a button bar with a select and a back prompt.
		/// </summary>
		public static StackPanel BuildSelectBackMenu() {
			// Same structure as BuildAcceptRejectMenu with fixed BtnSelect and BtnBack texts. The
			// list dialogs and the back-button variant of CreateMenuPopup use it.
			NodeBuilder root = NodeBuilder.CreateStyled(new Vector4(BorderWidth), null, OverlayColor, null, null, null, Align.Left | Align.CenterV, AxisMatch.Horizontal, null, null);
			NodeBuilder row = NodeBuilder.CreateToggle().WithStyle(new WorkerPortrait(), null, null, null, null, null, null, null, null);
			StackPanel buttons = (StackPanel)NodeBuilder.Create()
				.WithStyle(new Profiles.ButtonPrompt(Strings.GetText(Strings.Instance.BtnSelect), new ControllerState.Button[] { ControllerState.Button.MenuAccept }), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null)
				.WithStyle(new Profiles.ButtonPrompt(Strings.GetText(Strings.Instance.BtnBack), new ControllerState.Button[] { ControllerState.Button.MenuBack }), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null);
			StackPanel content = (StackPanel)row.WithStyle(buttons, null, null, null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, Stacking.Horizontal, null, null, null);
			return (StackPanel)root.WithStyle(content, null, null, null, null, null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Builds a button bar with a single accept prompt.
		/// </summary>
		public static StackPanel BuildAcceptMenu(Strings.Instance accept = Strings.Instance.BtnAccept) {
			// Single-prompt variant bound only to MenuAccept. CreateCloseDialog passes its own
			// button text here, so the prompt can carry reject text while still answering
			// MenuAccept.
			NodeBuilder root = NodeBuilder.CreateStyled(new Vector4(BorderWidth), null, OverlayColor, null, null, null, Align.Left | Align.CenterV, AxisMatch.Horizontal, null, null);
			NodeBuilder row = NodeBuilder.CreateToggle().WithStyle(new WorkerPortrait(), null, null, null, null, null, null, null, null);
			StackPanel buttons = (StackPanel)NodeBuilder.Create()
				.WithStyle(new Profiles.ButtonPrompt(Strings.GetText(accept), new ControllerState.Button[] { ControllerState.Button.MenuAccept }), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null);
			StackPanel content = (StackPanel)row.WithStyle(buttons, null, null, null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, Stacking.Horizontal, null, null, null);
			return (StackPanel)root.WithStyle(content, null, null, null, null, null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Builds a button bar with a single back prompt.
		/// </summary>
		public static StackPanel BuildBackMenu(Strings.Instance back = Strings.Instance.BtnBack) {
			// Unlike the other bars, the back prompt is built as a ShapeTimeline through
			// BuildPromptWithFallback and shown through RichText rather than a ButtonPrompt.
			ShapeTimeline prompt = Strings.BuildPromptWithFallback(Strings.GetText(back), new ControllerState.Button[] { ControllerState.Button.MenuBack });
			NodeBuilder root = NodeBuilder.CreateStyled(new Vector4(BorderWidth), null, OverlayColor, null, null, null, Align.Left | Align.CenterV, AxisMatch.Horizontal, null, null);
			NodeBuilder row = NodeBuilder.CreateToggle().WithStyle(new WorkerPortrait(), null, null, null, null, null, null, null, null);
			StackPanel buttons = (StackPanel)NodeBuilder.Create()
				.WithStyle(new RichText(prompt, false), new Vector4(0f, 0f, BorderWidth, 0f), null, null, null, null, null, null, null, null, null);
			StackPanel content = (StackPanel)row.WithStyle(buttons, null, null, null, null, null, null, Align.Right | Align.CenterV, AxisMatch.None, Stacking.Horizontal, null, null, null);
			return (StackPanel)root.WithStyle(content, null, null, null, null, null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Adds a labelled number picker.
		/// </summary>
		public static StackPanel CreateNumberPicker(string label, int min, int max, Action<int> onChange) {
			// Stacks three children in a PanelColor node: the label with BorderWidth padding and a
			// bottom margin, a NumberSlider over min..max that receives onChange, and a 0.3-wide
			// spacer after it.
			return (StackPanel)NodeBuilder.CreateStyled(null, null, null, PanelColor, null, null, null, null, null, null)
				.WithStyle(new TextLabel(label, false), new Vector4(BorderWidth), new Vector4(0f, 0f, 0f, BorderWidth), null, null, null, null, null, null, null, null, false)
				.WithStyle(new NumberSlider(min, max), null, null, null, null, null, null, null, null, onChange)
				.WithStyle(new Profiles.Spacer(new Vector2(0.3f, 0f)), null, null, null, null, null, null, null, null);
		}

		/// <summary>
		/// Creates a dialogue with a title and a list of elements.
		/// </summary>
		public static OptInPanel CreateListDialog(string title, List<LayoutElement> items, OptInPanel parent, bool showButtons = true, Controller input = null) {
			// The parent is hidden before the dialog is added, so only the dialog is shown. The
			// OnClosed handler below is what brings the parent back.
			parent?.ScreenManager.HideScreen(parent);
			// Content order is fixed: the title label on PanelColor, then the caller's items in
			// one OverlayColor stack with both showButtons flags and a 0.4 value forwarded, then a
			// select/back bar.
			NodeBuilder content = NodeBuilder.CreateStyled(null, new Vector4(0f, 0.015f, 0.015f, 0f), null, null, null, null, Align.Right | Align.Up, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle((StackPanel)NodeBuilder.Create().WithChildren(items), null, null, OverlayColor, null, showButtons, showButtons, null, null, null, 0.4f, null, null)
				.WithStyle(BuildSelectBackMenu(), null, null, null, null, null, null, null, null, null, null, null, null);
			// An explicit controller wins. Otherwise the dialog takes the parent's ActiveInput,
			// and with neither it gets null.
			if (input == null) {
				input = parent?.ActiveInput;
			}
			OptInPanel dialogue = new OptInPanel((StackPanel)content, input);
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialogue);
			if (parent != null) {
				// On close the parent is re-added to the renderer unless it is already exiting, so
				// a parent that closed in the meantime is not brought back. With a null parent
				// nothing is hidden or restored, and IsPopup keeps its default.
				dialogue.OnClosed += () => {
					if (!((IScreen)parent).IsExiting()) {
						GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)parent);
					}
				};
				// The dialog is a popup when its parent is one.
				dialogue.IsPopup = parent.IsPopup;
			}
			return dialogue;
		}

		/// <summary>
		/// Creates a dialogue with a title, a subtitle and a list of elements.
		/// </summary>
		public static OptInPanel CreateTitledListDialog(string title, string subtitle, List<LayoutElement> items, OptInPanel parent, bool showButtons = true) {
			// Same flow as CreateListDialog with a subtitle label under the title. Here the input
			// always comes from the parent, and the parent is re-added on close without the
			// IsExiting check.
			parent?.ScreenManager.HideScreen(parent);
			NodeBuilder content = NodeBuilder.CreateStyled(null, new Vector4(0f, 0.015f, 0.015f, 0f), null, null, null, null, Align.Right | Align.Up, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(new TextLabel(subtitle, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle((StackPanel)NodeBuilder.Create().WithChildren(items), null, null, OverlayColor, null, showButtons, showButtons, null, null, null, 0.4f, null, null)
				.WithStyle(BuildSelectBackMenu(), null, null, null, null, null, null, null, null, null, null, null, null);
			// With a null parent the dialog is created with null input and is not tied to any
			// other screen.
			OptInPanel dialogue = new OptInPanel((StackPanel)content, parent?.ActiveInput);
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialogue);
			if (parent != null) {
				dialogue.OnClosed += () => { GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)parent); };
				dialogue.IsPopup = parent.IsPopup;
			}
			return dialogue;
		}

		/// <summary>
		/// Creates a dialogue with a title, a subtitle, a leading element and a list of elements.
		/// </summary>
		public static OptInPanel CreateTitledItemDialog(string title, string subtitle, LayoutElement item, List<LayoutElement> items, OptInPanel parent, bool showButtons = true) {
			// Like CreateTitledListDialog, but the subtitle sits on OverlayColor instead of
			// PanelColor, and the single item is placed between the subtitle and the list.
			parent?.ScreenManager.HideScreen(parent);
			NodeBuilder content = NodeBuilder.CreateStyled(null, new Vector4(0f, 0.015f, 0.015f, 0f), null, null, null, null, Align.Right | Align.Up, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(new TextLabel(subtitle, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), OverlayColor, null, null, null, null, null, null, null, false)
				.WithStyle(item, null, null, null, null, null, null, null, null)
				.WithStyle((StackPanel)NodeBuilder.Create().WithChildren(items), null, null, OverlayColor, null, showButtons, showButtons, null, null, null, 0.4f, null, null)
				.WithStyle(BuildSelectBackMenu(), null, null, null, null, null, null, null, null, null, null, null, null);
			OptInPanel dialogue = new OptInPanel((StackPanel)content, parent?.ActiveInput);
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialogue);
			if (parent != null) {
				dialogue.OnClosed += () => { GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)parent); };
				dialogue.IsPopup = parent.IsPopup;
			}
			return dialogue;
		}

		/// <summary>
		/// Adds an element that will call the specified delegate when accepted.
		/// </summary>
		public static StackPanel CreateActionItem(string text, Action onSelected) {
			// The two nulls are the hint and detail texts that CreateHintedActionItem and
			// CreateDetailedActionItem fill in. All three variants pass false as the last
			// argument.
			return new ConfirmDialog(text, onSelected, (string)null, (string)null, false);
		}

		/// <summary>
		/// Adds a checkbox that will call the specified delegate when toggled.
		/// </summary>
		public static StackPanel CreateToggleItem(string label, bool value, Action<bool> onToggled) {
			// The check and cross strings are passed to the Checkbox along with the label and
			// value, and onToggled is stored as its Toggled delegate. Padding and EnabledColor
			// follow the class-wide BorderWidth and PanelColor.
			return new Checkbox(label, value, "✓", "×") { Orientation2 = Stacking.Horizontal, Padding = new Vector4(BorderWidth), EnabledColor = PanelColor, Orientation = AxisMatch.Horizontal, Toggled = onToggled };
		}

		/// <summary>
		/// Adds a checkbox that will call the specified delegate when toggled.
		/// </summary>
		public static StackPanel CreateToggleItem(LayoutElement label, bool value, Action<bool> onToggled) {
			// Overload for a prebuilt label element; every other setting matches the string
			// overload.
			return new Checkbox(label, value, "✓", "×") { Orientation2 = Stacking.Horizontal, Padding = new Vector4(BorderWidth), EnabledColor = PanelColor, Orientation = AxisMatch.Horizontal, Toggled = onToggled };
		}

		/// <summary>
		/// Adds an element that will call the specified delegate when accepted.
		/// </summary>
		public static StackPanel CreateHintedActionItem(string text, string hint, Action onSelected) {
			// Passes the hint in the third slot and leaves the detail null.
			return new ConfirmDialog(text, onSelected, hint, (string)null, false);
		}

		/// <summary>
		/// Adds an element that will call the specified delegate when accepted.
		/// </summary>
		public static StackPanel CreateDetailedActionItem(string text, string hint, string detail, Action onSelected) {
			return new ConfirmDialog(text, onSelected, hint, detail, false);
		}

		/// <summary>
		/// Adds wrapped text.
		/// </summary>
		public static StackPanel CreateTextBlock(string text, float maxWidth, float sizeMul, bool wrap = true, bool keepParagraphs = true) {
			// Carriage returns are dropped first, so CRLF input behaves like LF in every later
			// replacement.
			text = text.Replace("\r", "");
			if (wrap) {
				// With wrapping, blank-line paragraph breaks are parked in the private-use
				// character U+E009. Single newlines then become spaces, and the placeholder turns
				// back into one newline. Example: "a\nb\n\nc" becomes "a b\nc". Any U+E009 already
				// present in the input also ends up as a newline.
				if (keepParagraphs) {
					text = text.Replace("\n\n", "\uE009");
				}
				text = text.Replace('\n', ' ');
				text = text.Replace('\uE009', '\n');
			}
			// Any remaining double newline, as when wrap is false, gets a space in between, so the
			// blank line survives as a label holding one space: "a\n\nb" becomes "a\n \nb".
			text = text.Replace("\n\n", "\n \n");
			// WrapText inserts breaks to fit maxWidth using the screen manager's font at a size of
			// MinimumStep times sizeMul. The result is split back into one label per line.
			text = OverlayRenderer.WrapText(text, GameContext.GetCurrent().GetScreenManager().Font(), LayoutElement.MinimumStep * sizeMul, maxWidth);
			return CreateLineList(text, sizeMul);
		}

		/// <summary>
		/// Adds text, one label per line.
		/// </summary>
		public static StackPanel CreateLineList(string text, float scale) {
			// Every segment from Split becomes a label, including empty ones, so empty text still
			// yields one empty label.
			StackPanel panel = new StackPanel();

			foreach (string line in text.Split('\n')) {
				TextLabel label = new TextLabel(line, false);
				label.FontScale = scale;
				// Only the Y and W padding components are set, to 0.001 each. The other components
				// keep whatever TextLabel starts with.
				label.Padding.Y = 0.001f;
				label.Padding.W = 0.001f;
				((ContainerBase)panel).AddChild(label);
			}
			// Navigation is enabled on the resulting panel, with wrap-around.
			panel.WrapAround = true;
			panel.EnableNavigation = true;

			return panel;
		}

		/// <summary>
		/// Creates a message box around a menu.
		/// </summary>
		public static OptInPanel CreateMenuPopup(string title, StackPanel content, bool withBackButton = true) {
			// Unlike the list dialogs, this popup has no parent to hide or restore and is given no
			// controller. The caller's content is added as-is after the title.
			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(content, null, null, OverlayColor, null, true, true, null, null, null, 0.4f, null, null);
			// withBackButton selects the select/back bar; otherwise an accept-only bar is used.
			OptInPanel popup = new OptInPanel((StackPanel)body.WithStyle(withBackButton ? BuildSelectBackMenu() : BuildAcceptMenu(Strings.Instance.BtnAccept), null, null, null, null, null, null, null, null, null, null, null, null));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)popup);
			return popup;
		}

		/// <summary>
		/// Creates a message box with accept and reject buttons.
		/// </summary>
		public static OptInPanel CreateConfirmDialog(string title, string message, Action onAccept, Action onReject, bool negative = false, Strings.Instance acceptButton = Strings.Instance.BtnAccept, Strings.Instance rejectButton = Strings.Instance.BtnReject) {
			// The message becomes an auto-width label on OverlayColor with BorderWidth padding.
			// All buttons and callbacks are handled by CreateConfirmItemDialog.
			TextLabel label = new TextLabel(message, new Vector4(BorderWidth), new Vector4(0f), OverlayColor);
			label.AutoWidth = true;
			return CreateConfirmItemDialog(title, (LayoutElement)label, onAccept, onReject, negative, acceptButton, rejectButton);
		}

		/// <summary>
		/// Creates a message box with accept and reject buttons around an element.
		/// </summary>
		public static OptInPanel CreateConfirmItemDialog(string title, LayoutElement content, Action onAccept, Action onReject, bool negative = false, Strings.Instance acceptButton = Strings.Instance.BtnAccept, Strings.Instance rejectButton = Strings.Instance.BtnReject) {
			// The outer node is transparent and gets both axis-match flags. The visible body is
			// its only child.
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, Color.Transparent, null, null, null, null, AxisMatch.Horizontal | AxisMatch.Vertical, null, null);
			StackPanel body = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f, 0.015f, 0.015f, 0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(content, null, null, null, null, null, null, null, null)
				.WithStyle(BuildAcceptRejectMenu(acceptButton, rejectButton), null, null, null, null, null, null, null, null, null, null, null, null)
				.WithStyle(new MenuPrompt(true), null, null, null, null, true, null, null, null, (Action<MenuPrompt>)null,
					prompt => {
						// Of the MenuPrompt's two handlers, this first one runs onReject and the
						// next one runs onAccept. Each calls MarkRootDirty on the prompt before
						// the caller's callback, and either callback may be null.
						prompt.MarkRootDirty();
						onReject?.Invoke();
					},
					prompt => {
						prompt.MarkRootDirty();
						onAccept?.Invoke();
					});
			// negative moves the body to the left edge; otherwise it sits on the right. Both
			// placements are vertically centered.
			OptInPanel dialog = new OptInPanel((StackPanel)root.WithStyle(body, null, null, null, null, null, null, negative ? Align.CenterV | Align.Left : Align.CenterV | Align.Right, AxisMatch.None, null, null, null, null));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialog);
			return dialog;
		}

		/// <summary>
		/// Creates a message box around an element that is closed with a single button.
		/// </summary>
		public static OptInPanel CreateCloseDialog(string title, LayoutElement content, Action onClose, bool negative = false, Strings.Instance button = Strings.Instance.BtnReject) {
			// Same layout as CreateConfirmItemDialog, but with a one-prompt bar. Its text defaults
			// to BtnReject, yet it is built by BuildAcceptMenu, so it is bound to MenuAccept.
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, Color.Transparent, null, null, null, null, AxisMatch.Horizontal | AxisMatch.Vertical, null, null);
			StackPanel body = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f, 0.015f, 0.015f, 0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(content, null, null, null, null, null, null, null, null)
				.WithStyle(BuildAcceptMenu(button), null, null, null, null, null, null, null, null, null, null, null, null)
				.WithStyle(new MenuPrompt(true), null, null, null, null, true, null, null, null, (Action<MenuPrompt>)null,
					prompt => {
						// Only this first handler does anything: it calls MarkRootDirty and then
						// onClose. The second handler is empty, so that prompt path runs no caller
						// code.
						prompt.MarkRootDirty();
						onClose?.Invoke();
					},
					prompt => { });
			OptInPanel dialog = new OptInPanel((StackPanel)root.WithStyle(body, null, null, null, null, null, null, negative ? Align.CenterV | Align.Left : Align.CenterV | Align.Right, AxisMatch.None, null, null, null, null));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialog);
			return dialog;
		}

		/// <summary>
		/// Creates a message box whose action asks for confirmation before it runs.
		/// </summary>
		public static IScreen CreateConfirmedActionDialog(string title, string message, string confirmTitle, string confirmMessage, Action onConfirm) {
			// The body shows the title, the message and a back bar. The MenuPrompt is created with
			// false, where the other dialogs pass true.
			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, false)
				.WithStyle(new TextLabel(message, false), new Vector4(BorderWidth), null, OverlayColor, null, null, null, null, null, null, null, false)
				.WithStyle(BuildBackMenu(Strings.Instance.BtnBack), null, null, null, null, null, null, null, null, null, null, null, null);
			OptInPanel dialog = new OptInPanel((StackPanel)body.WithStyle(new MenuPrompt(false), null, null, null, null, true, null, null, null, (Action<MenuPrompt>)null,
				prompt => {
					// The first handler opens a second dialog through CreateConfirmDialog instead
					// of acting directly. Only when that dialog is accepted does it call
					// MarkRootDirty on this outer prompt and then onConfirm. Rejecting the second
					// dialog runs an empty action.
					CreateConfirmDialog(confirmTitle, confirmMessage, () => {
						prompt.MarkRootDirty();
						onConfirm();
					}, () => { }, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
				},
				prompt => { }));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialog);
			return dialog;
		}

		/// <summary>
		/// Creates a message box with a single accept button.
		/// </summary>
		public static OptInPanel CreateInfoDialog(string title, string message, Action onSelected, bool negative = false) {
			// negative is forwarded to both labels as their last argument. It is not used for
			// placement, as it is in CreateConfirmItemDialog.
			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, negative)
				.WithStyle(new TextLabel(message, false), new Vector4(BorderWidth), null, OverlayColor, null, null, null, null, null, null, null, negative)
				.WithStyle(BuildAcceptMenu(Strings.Instance.BtnAccept), null, null, null, null, null, null, null, null, null, null, null, null);
			OptInPanel dialog = new OptInPanel((StackPanel)body.WithStyle(new MenuPrompt(true), null, null, null, null, true, null, null, null, (Action<MenuPrompt>)null,
				prompt => {
					// Both handlers do the same thing, MarkRootDirty and then onSelected, so
					// either prompt path runs the callback.
					prompt.MarkRootDirty();
					onSelected?.Invoke();
				},
				prompt => {
					prompt.MarkRootDirty();
					onSelected?.Invoke();
				}));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialog);
			return dialog;
		}

		/// <summary>
		/// Creates a message box with a single accept button bound to a controller.
		/// </summary>
		public static OptInPanel CreateInfoDialogWithSource(string title, string message, Action onSelected, Controller input) {
			// CreateInfoDialog has already registered the dialog with the renderer by the time its
			// ActiveInput is set here.
			OptInPanel dialog = CreateInfoDialog(title, message, onSelected, false);
			dialog.ActiveInput = input;
			return dialog;
		}

		/// <summary>
		/// Creates a message box around an element with a single accept button.
		/// </summary>
		public static IScreen CreateHoverPopup(string title, LayoutElement content, Action onSelected, bool negative = false) {
			// Mirrors CreateInfoDialog, but puts a caller element with BorderWidth padding on
			// OverlayColor in place of the message label.
			NodeBuilder body = NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, negative)
				.WithStyle(content, new Vector4(BorderWidth), null, OverlayColor, null, null, null, null, null)
				.WithStyle(BuildAcceptMenu(Strings.Instance.BtnAccept), null, null, null, null, null, null, null, null, null, null, null, null);
			OptInPanel dialog = new OptInPanel((StackPanel)body.WithStyle(new MenuPrompt(true), null, null, null, null, true, null, null, null, (Action<MenuPrompt>)null,
				prompt => {
					prompt.MarkRootDirty();
					onSelected?.Invoke();
				},
				prompt => {
					prompt.MarkRootDirty();
					onSelected?.Invoke();
				}));
			GameContext.GetCurrent().GetRenderer().AddScreen((IScreen)dialog);
			return dialog;
		}

		/// <summary>
		/// Builds a title and a message without buttons.
		/// </summary>
		public static StackPanel CreateStaticLabel(string title, string message, bool negative = false) {
			// Returns the panel without an OptInPanel or renderer registration, so the caller
			// decides where it appears. The empty node added last gets true in the same two slots
			// that the list dialogs fill from showButtons.
			return (StackPanel)NodeBuilder.CreateStyled(null, null, null, null, null, null, Align.CenterV | Align.CenterH, AxisMatch.None, null, null)
				.WithStyle(new TextLabel(title, false), new Vector4(0.015f), new Vector4(0f, 0f, 0f, 0.01f), PanelColor, null, null, null, null, null, null, null, negative)
				.WithStyle(new TextLabel(message, false), new Vector4(BorderWidth), null, OverlayColor, null, null, null, null, null, null, null, negative)
				.WithStyle((StackPanel)NodeBuilder.Create(), null, null, null, null, true, true, null, null, null, null, null, null);
		}

		/// <summary>
		/// Sends the emoji of a held shortcut key, if any.
		/// </summary>
		public static bool TryHandleEmojiKey(Controller input, Action<string> onEmoji, bool items) {
			// EmojiModifier2 selects the arrow set and EmojiModifier the emote set.
			// SelectEmojiNames checks the arrow flag first, so holding both gives arrows.
			string[] names = SelectEmojiNames(input, input.IsHeld(ControllerState.Button.EmojiModifier2), input.IsHeld(ControllerState.Button.EmojiModifier), items);
			// EmojiKeys is scanned in order and the first held key wins; its index picks the name
			// from the chosen eight-entry array. Example: Emoji3 held with no modifier on a
			// keyboard with items false gives BoltEmojiNamesA[2], "Track".
			for (int index = 0; index < EmojiKeys.Length; index++) {
				if (input.IsHeld(EmojiKeys[index])) {
					onEmoji?.Invoke(names[index]);
					return true;
				}
			}
			// False tells callers that nothing was sent. CreateEmojiPicker uses this to decide
			// whether to build the picker.
			return false;
		}

		/// <summary>
		/// Gets the emoji bound to a button combination.
		/// </summary>
		public static string GetEmojiForButton(ControllerState.Button buttons, Controller input, bool items) {
			// Same lookup as TryHandleEmojiKey, but it reads the modifiers and keys as flags of
			// one button value instead of the controller's held state. Here input only decides
			// between the keyboard and other-controller arrays. Returns null when no emoji key
			// flag is set.
			string[] names = SelectEmojiNames(input, buttons.HasFlag(ControllerState.Button.EmojiModifier2), buttons.HasFlag(ControllerState.Button.EmojiModifier), items);
			for (int index = 0; index < EmojiKeys.Length; index++) {
				if (buttons.HasFlag(EmojiKeys[index])) {
					return names[index];
				}
			}
			return null;
		}

		private static string[] SelectEmojiNames(Controller input, bool arrows, bool emotes, bool items) {
			// Three choices feed the result: the items flag picks the item family, the arrow flag
			// is checked before the emote flag, and keyboard versus other controller picks one
			// array of each pair.
			bool keyboard = input is KeyboardController;
			// Language only matters for the non-item emote set. With either Chinese language the
			// chosen array has "Huaji" in its second slot instead of "Smile".
			bool chinese = Strings.GetCurrentLanguage() == Strings.LanguageID.ChineseSimpl || Strings.GetCurrentLanguage() == Strings.LanguageID.ChineseTrad;
			if (items) {
				if (arrows) {
					return keyboard ? ArrowNamesA : ArrowNamesB;
				}
				if (emotes) {
					return keyboard ? EmojiNamesA : EmojiNamesB;
				}
				// With items set and neither modifier, the item icons are returned; page 0 of
				// CreateEmojiMenu lands here.
				return keyboard ? ItemIconsA : ItemIconsB;
			}
			if (arrows) {
				return keyboard ? ArrowNamesC : ArrowNamesD;
			}
			if (emotes) {
				return keyboard ? (chinese ? ChineseEmojiNamesB : ChineseEmojiNamesA) : (chinese ? ChineseEmojiNamesC : EmojiNamesC);
			}
			// Non-item default set, which mixes item names with Bolt, ThumbsDown and ThumbsUp.
			return keyboard ? BoltEmojiNamesA : BoltEmojiNamesB;
		}

		/// <summary>
		/// Wraps a menu so that it only shows while its container is active.
		/// </summary>
		public static LayoutElement WrapWithToggle(StackPanel container) {
			// wasActive is captured by the update callback and holds the state seen at the last
			// switch, so the switcher changes only on a transition.
			bool wasActive = false;
			StackPanel wrapper = new StackPanel();
			wrapper.Orientation = AxisMatch.None;
			// Index 0 is a zero-size spacer and index 1 is the real container. Selecting 0 shows
			// the spacer in place of the container.
			SwitchGroup switcher = new SwitchGroup(new LayoutElement[] {
				new Profiles.Spacer(new Vector2(0f, 0f)),
				container
			});

			wrapper.UpdateCallback += (gameTime, input, focused) => {
				bool active = wrapper.IsDirty;
				// A switch happens only when wrapper.IsDirty differs from the remembered state and
				// the owner node is also dirty. Otherwise wasActive is left as is, so a skipped
				// transition is picked up on a later update.
				if (wasActive != active && wrapper.OwnerNode.IsDirty) {
					if (active) {
						switcher.SelectIndex(1);
						// Reset is called after each switch, in either direction.
						wrapper.Reset();
					} else {
						switcher.SelectIndex(0);
						wrapper.Reset();
					}
					wasActive = active;
				}
			};

			((ContainerBase)wrapper).AddChild(switcher);
			return wrapper;
		}

		/// <summary>
		/// Builds one page of the radial emoji menu for a worker.
		/// </summary>
		public static RadialLayoutNode CreateEmojiMenu(Worker worker, int page, bool items) {
			RadialLayoutNode menu = new RadialLayoutNode();
			menu.Radius = 0.1f;
			menu.IsDirty = true;
			IGameHost host = GameContext.GetCurrent().GetScreenManager();
			// number labels the entries from 1 to 8 in slot order.
			int number = 1;
			// Page maps to sets: page 0 uses neither modifier (item icons or the bolt set), page 1
			// is the emote set, and any other page value is the arrow set.
			string[] names = SelectEmojiNames(worker.GetAssignedController(), page != 0 && page != 1, page == 1, items);

			foreach (string name in names) {
				string key = null;
				KeyboardController keyboard;
				// Only keyboard controllers get a key hint; other controllers leave key null.
				if (ObjectLookup.TryCast<KeyboardController, Controller>(worker.GetAssignedController(), out keyboard)) {
					if (keyboard.IsSplit()) {
						// On a split keyboard, the left half shows digits on page 0 and F-keys on
						// page 1, while the other half shows digits only on page 0. An unsplit
						// keyboard behaves like the left half. Page 2 never gets a key hint.
						if (keyboard.GetParent() != null && ReferenceEquals(keyboard.GetParent().GetLeft(), keyboard)) {
							if (page == 0) {
								key = number.ToString();
							} else if (page == 1) {
								key = "F" + number.ToString();
							}
						} else if (page == 0) {
							key = number.ToString();
						}
					} else if (page == 0) {
						key = number.ToString();
					} else if (page == 1) {
						key = "F" + number.ToString();
					}
				}
				string description = null;
				// Descriptions exist only for the item page. Enum.Parse throws ArgumentException
				// if "BotComDescr" plus the name is not a Strings.Instance member, so every item
				// icon name needs such a member.
				if (items && page == 0) {
					description = Strings.GetText((Strings.Instance)Enum.Parse(typeof(Strings.Instance), "BotComDescr" + name));
				}
				TextLabelNode node = new TextLabelNode(key, name, description);
				// The icon is loaded from "Emoji/" plus the name through the screen manager and
				// drawn at scale 0.065 inside the label node.
				ScalableNode icon = new ScalableNode(host.LoadSettings("Emoji/" + name), 1f);
				icon.Scale = 0.065f;

				node.Color = OverlayColor;
				node.Padding = new Vector4(0f);
				node.CornerSize = 0.01f;
				node.EnabledColor = PanelColor;
				((ContainerBase)node).AddChild(icon);
				((ContainerBase)menu).AddChild(node);
				number++;
			}
			// lastIndex and the 0.2 countdown give a short grace period. After the selection
			// leaves every entry, releasing the trigger before the countdown expires still sends
			// the last selected emoji.
			int lastIndex = -1;
			Countdown timer = new Countdown(0.2f, Priority.Low, (Action)null, false);

			menu.UpdateCallback += (gameTime, input, focused) => {
				// If the worker loses its controller, the menu calls MarkRootDirty and skips all
				// input handling.
				if (worker.GetAssignedController() == null) {
					((LayoutElement)menu).MarkRootDirty();
					return;
				}
				timer.Update(gameTime);
				// Releasing EmojiTrigger sends the current selection, or the remembered one within
				// the grace period, and marks the root dirty even when nothing was sent. While the
				// trigger is held, a shortcut key sends its emoji directly.
				if (!worker.GetAssignedController().IsHeld(ControllerState.Button.EmojiTrigger)) {
					if (menu.RawSelectedIndex >= 0) {
						worker.ShowEmote(names[menu.RawSelectedIndex]);
					} else if (!timer.IsExpired && lastIndex >= 0) {
						worker.ShowEmote(names[lastIndex]);
					}
					((LayoutElement)menu).MarkRootDirty();
				} else if (TryHandleEmojiKey(worker.GetAssignedController(), worker.ShowEmote, items)) {
					((LayoutElement)menu).MarkRootDirty();
				}
				// While an entry is selected it is remembered and the countdown is stopped. Once
				// nothing is selected, the countdown is started if it is not already running, so
				// it measures the time since the selection was lost.
				if (menu.RawSelectedIndex >= 0) {
					lastIndex = menu.RawSelectedIndex;
					timer.Stop();
				} else if (!timer.IsRunning) {
					timer.Start();
				}
			};
			return menu;
		}

		/// <summary>
		/// Builds the emoji picker shown above a worker.
		/// </summary>
		public static SpriteWidget CreateEmojiPicker(Worker worker, bool items) {
			// If a shortcut key is already held, its emoji is sent at once and no picker is built,
			// so callers must handle a null result.
			if (TryHandleEmojiKey(worker.GetAssignedController(), worker.ShowEmote, items)) {
				return null;
			}
			// The trigger held at open time picks the starting page: EmojiTrigger2 gives page 1,
			// otherwise EmojiTrigger3 gives page 2, otherwise page 0.
			bool secondPage = worker.GetAssignedController().IsHeld(ControllerState.Button.EmojiTrigger2);
			bool thirdPage = worker.GetAssignedController().IsHeld(ControllerState.Button.EmojiTrigger3);
			// All three pages are built up front and kept in the switcher, and each one polls the
			// controller in its own update callback.
			LayoutElement[] pages = new LayoutElement[] {
				CreateEmojiMenu(worker, 0, items),
				CreateEmojiMenu(worker, 1, items),
				CreateEmojiMenu(worker, 2, items)
			};
			SwitchGroup switcher = new SwitchGroup(pages);
			switcher.Orientation = AxisMatch.None;
			switcher.Alignment = Align.Left | Align.Up;
			int page = secondPage ? 1 : thirdPage ? 2 : 0;
			// Page 0 is not selected explicitly; it relies on the switcher's initial choice.
			if (page > 0) {
				switcher.SelectIndex(page);
			}

			switcher.UpdateCallback += (gameTime, input, focused) => {
				// Each EmojiModifier press consumed here steps the page forward modulo the page
				// count: 0 to 1 to 2 and back to 0.
				if (worker.GetAssignedController() != null && worker.GetAssignedController().ConsumeHeld(ControllerState.Button.EmojiModifier, true)) {
					page = (page + 1) % pages.Length;
					switcher.SelectIndex(page);
				}
			};
			// The widget is anchored to the worker, offset on Z by half the worker's rendered
			// height, and reads input from the worker's controller.
			SpriteWidget widget = new SpriteWidget(switcher, true);
			widget.Anchor = worker;

			widget.CenterOnSelect = true;
			widget.InputState = worker.GetAssignedController();
			widget.AnchorOffset = new Vector3(0f, 0f, worker.RenderState.GetHeight() / 2f);

			return widget;
		}

		/// <summary>
		/// Builds a list of workers grouped by category.
		/// </summary>
		public static StackPanel CreateGroupedList(List<Worker> workers, Func<IEnumerable<Worker>, LayoutElement> buildRow) {
			// Only workers whose slot is set and that are not owners are listed, grouped by the
			// integer slot value. An empty or fully filtered list gives a panel with no groups.
			IEnumerable<IGrouping<int, Worker>> groups = workers
				.Where(worker => ((Context)worker).Slots.IsSet((Context)worker) && !((Context)worker).IsOwner)
				.GroupBy(worker => ((Context)worker).Slots.Get((Context)worker));
			float iconSize = 0.03f;
			Vector4 groupPadding = new Vector4(0.005f, 0f, 0.005f, 0f);
			Vector4 iconPadding = new Vector4(0.005f, 0f, 0f, 0f);
			return (StackPanel)NodeBuilder.CreateStyled(new Vector4(0.01f), null, OverlayColor, null, null, null, null, null, null, null)
				.WithChildren(groups.Select<IGrouping<int, Worker>, LayoutElement>((group, index) => {
					// Each group row shows every member's body sprite at size 0.03 in a horizontal
					// stack, then a caption, then whatever buildRow returns for the group.
					NodeBuilder row = NodeBuilder.MaxLayout()
						.WithStyle((StackPanel)NodeBuilder.Create().WithChildren(group.Select(member => new ScalableNode(member.GetBodySprite(), iconSize))), null, iconPadding, null, null, null, null, Align.Left | Align.CenterV, AxisMatch.None, Stacking.Horizontal, null, null, null);
					// The caption uses the first member's leaderboard name, or null when it is
					// unset, and the DisplayName of what the active screen's Find returns for the
					// group key.
					TextureLabel caption = new TextureLabel(group.First().leaderboardNameProperty.GetOrDefault((string)null, (Context)group.First()), GameApp.GetActiveScreen().Find(group.Key).DisplayName, iconSize, false);
					return (StackPanel)row
						.WithStyle((ImageElement)caption, null, groupPadding, null, null, null, null, null, null)
						.WithStyle(buildRow(group), null, groupPadding, null, null, null, null, null, null);
				}));
		}

		/// <summary>
		/// Slot order here fixes both the key priority in TryHandleEmojiKey and the index into
		/// every name array. Each array below has eight entries to match.
		/// </summary>
		private static readonly ControllerState.Button[] EmojiKeys = new ControllerState.Button[] {
			ControllerState.Button.Emoji1,
			ControllerState.Button.Emoji2,
			ControllerState.Button.Emoji3,
			ControllerState.Button.Emoji4,
			ControllerState.Button.Emoji5,
			ControllerState.Button.Emoji6,
			ControllerState.Button.Emoji7,
			ControllerState.Button.Emoji8
		};

		/// <summary>
		/// Semi-transparent dark background, alpha 180 of 255, used behind content and button bars.
		/// These three fields are public and writable, so a change affects every element built
		/// afterwards.
		/// </summary>
		public static Microsoft.Xna.Framework.Color OverlayColor = new Microsoft.Xna.Framework.Color(30, 30, 30, 180);
		/// <summary>
		/// Opaque variant used for title labels, the number picker and enabled item highlights.
		/// </summary>
		public static Microsoft.Xna.Framework.Color PanelColor = new Microsoft.Xna.Framework.Color(45, 45, 45, 255);
		/// <summary>
		/// Shared padding and margin value used by most builders.
		/// </summary>
		public static float BorderWidth = 0.01f;
		/// <summary>
		/// Keyboard item set; ItemIconsB holds the same names in another order for other
		/// controllers. Every name here needs a BotComDescr member for CreateEmojiMenu.
		/// </summary>
		public static readonly string[] ItemIconsA = new string[]{
			"Iron",
			"Wood",
			"Track",
			"BucketWater",
			"Dynamite",
			"BoxRestock",
			"Restock",
			"Bridge"
		};
		public static readonly string[] EmojiNamesA = new string[]{
			"Hearteyes",
			"Smile",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		};

		public static readonly string[] ItemIconsB = new string[]{
			"Iron",
			"Dynamite",
			"Wood",
			"BoxRestock",
			"Track",
			"Restock",
			"BucketWater",
			"Bridge"
		};
		public static readonly string[] EmojiNamesB = new string[]{
			"Hearteyes",
			"Smile",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		};

		/// <summary>
		/// ArrowNamesA through ArrowNamesD hold the same eight names. A and C serve keyboards and B
		/// and D other controllers, with A and B used when items is set.
		/// </summary>
		public static readonly string[] ArrowNamesA = new string[]{
			"ArrowUp",
			"Stopwatch1",
			"ArrowRight",
			"Stopwatch5",
			"ArrowDown",
			"Scroll",
			"ArrowLeft",
			"Wave"
		};
		public static readonly string[] ArrowNamesB = new string[]{
			"ArrowUp",
			"Stopwatch1",
			"ArrowRight",
			"Stopwatch5",
			"ArrowDown",
			"Scroll",
			"ArrowLeft",
			"Wave"
		};
		/// <summary>
		/// Non-item default set for keyboards; BoltEmojiNamesB holds the same names in another
		/// order for other controllers.
		/// </summary>
		public static readonly string[] BoltEmojiNamesA = new string[]{
			"Iron",
			"Wood",
			"Track",
			"BucketWater",
			"Dynamite",
			"Bolt",
			"ThumbsDown",
			"ThumbsUp"
		};

		public static readonly string[] BoltEmojiNamesB = new string[]{
			"Iron",
			"Dynamite",
			"Wood",
			"Bolt",
			"Track",
			"ThumbsDown",
			"BucketWater",
			"ThumbsUp"
		};

		/// <summary>
		/// Keyboard emote set used when the language is not Chinese.
		/// </summary>
		public static readonly string[] ChineseEmojiNamesA = new string[]{
			"Hearteyes",
			"Smile",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		};
		/// <summary>
		/// Keyboard emote set used for either Chinese language.
		/// </summary>
		public static readonly string[] ChineseEmojiNamesB = new string[]{
			"Hearteyes",
			"Huaji",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		}; public static readonly string[] ArrowNamesC = new string[]{
			"ArrowUp",
			"Stopwatch1",
			"ArrowRight",
			"Stopwatch5",
			"ArrowDown",
			"Scroll",
			"ArrowLeft",
			"Wave"
		};

		/// <summary>
		/// Emote set for non-keyboard controllers when the language is not Chinese.
		/// </summary>
		public static readonly string[] EmojiNamesC = new string[]{
			"Hearteyes",
			"Smile",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		};
		/// <summary>
		/// Emote set for non-keyboard controllers in either Chinese language.
		/// </summary>
		public static readonly string[] ChineseEmojiNamesC = new string[]{
			"Hearteyes",
			"Huaji",
			"Thinking",
			"Sad",
			"Angry",
			"Warning",
			"Question",
			"GG"
		}; public static readonly string[] ArrowNamesD = new string[]{
			"ArrowUp",
			"Stopwatch1",
			"ArrowRight",
			"Stopwatch5",
			"ArrowDown",
			"Scroll",
			"ArrowLeft",
			"Wave"
		};
	}
}
