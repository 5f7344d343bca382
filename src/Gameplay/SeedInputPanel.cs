/*
 * Provides a short seed text field that an owned worker opens by pressing inside its input label.
 * Apply first applies any result left by the platform text prompt, then sets the label's active
 * state from worker presence, starts editing on a press, and while editing reads keyboard keys
 * into TypedText with a trailing "|" as cursor. For a gamepad, the platform prompt is used when
 * TryRequestLobby accepts. Otherwise the worker's controller is recorded in lockedControllers, the
 * worker is held still each update, and EndEdit releases it. In debug mode only
 * keyboard-controlled workers count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gameplay
{
	public class SeedInputPanel : Components.TextEntity, Layout.IMovement, Scripting.IUpdatable
	{
		public bool IsReadOnly;

		protected Contracts.Hint InputLabel;

		protected const string CursorText = "|";

		/// <summary>
		/// The X of this offset places InputLabel 6 units to the right of the panel whenever
		/// SetEnabled runs.
		/// </summary>
		private Vector2 labelOffset = new Vector2(6f, 1.5f);

		/// <summary>
		/// Controllers of workers that entered keyboard editing, keyed by worker EntityId; EndEdit
		/// clears them.
		/// </summary>
		private Dictionary<int, Callbacks.Controller> lockedControllers = new Dictionary<int, Callbacks.Controller>(Scripting.DelegateEqualityComparer<int>.Default());

		/// <summary>
		/// Text typed so far, without the cursor character.
		/// </summary>
		protected string TypedText;

		private bool editing;

		private string promptTitle;

		/// <summary>
		/// Accepted text from the prompt callback, written to InputLabel on the next Apply.
		/// </summary>
		private string pendingText;

		/// <summary>
		/// OnTextEntered sets this whether the prompt was accepted or not, so the next Apply ends
		/// editing in both cases.
		/// </summary>
		private bool editFinished;

		/// <summary>
		/// Longest text kept by typing and accepted by paste validation.
		/// </summary>
		public int MaxLength = 5;

		public SeedInputPanel(string title, Scripting.Switch state = Scripting.Switch.Off) : base(state)
		{
			TypedText = string.Empty;
			InputLabel = new Contracts.Hint(new Vector2(6f, 1.5f), !Profiles.GameplayScreen.IsSettingEnabled());
			InputLabel.SetAxis(Contracts.Axis.Option1);
			InputLabel.SetAlignment(Contracts.Hint.Alignment.BrW);
			InputLabel.SetShowBorder(false);
			Attach(Contracts.Hint.Alignment.Brt);
			textBox.SetVisible(textBox.IsVisible());
			textBox.SetText(title, (List<Discord.Entry>)null);
			promptTitle = title;
		}

		public string GetTypedText()
		{
			return TypedText;
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		protected bool IsEditing()
		{
			return editing;
		}

		private void SetEditing(bool value)
		{
			editing = value;
		}

		public Contracts.Kind GetCurrentSeed()
		{
			return textBox.GetKind();
		}

		public void SetCurrentSeed(Contracts.Kind seed)
		{
			textBox.SetKind(seed, false);
			InputLabel.SetKind(seed, false);
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			InputLabel.SetPosition(WorldPosition + new Vector3(labelOffset.X, 0f, 0f));
		}

		/// <summary>
		/// Appends only while the text is shorter than MaxLength, and ends editing once the limit
		/// is reached: with MaxLength 5, typing "e" after "abcd" gives "abcde", and EndEdit then
		/// shows it without the cursor.
		/// </summary>
		protected virtual void AppendText(Statistics.UpdateContext context, string text)
		{
			if (TypedText.Length < MaxLength)
			{
				TypedText += text;
				InputLabel.SetText($"{TypedText}|", (List<Discord.Entry>)null);
			}
			if (TypedText.Length >= MaxLength)
			{
				EndEdit(context, false);
			}
		}

		/// <summary>
		/// Removes the last character; on empty text nothing changes.
		/// </summary>
		protected virtual void Backspace(Statistics.UpdateContext context)
		{
			if (TypedText.Length > 0)
			{
				TypedText = TypedText.Substring(0, TypedText.Length - 1);
				InputLabel.SetText($"{TypedText}|", (List<Discord.Entry>)null);
			}
		}

		/// <summary>
		/// Does nothing while already editing. If the worker's controller is a gamepad and the
		/// platform prompt is accepted, the text comes back through OnTextEntered and no controller
		/// is locked; otherwise the controller is locked for keyboard typing.
		/// </summary>
		protected virtual void TryEnterEdit(Statistics.UpdateContext context, Worker worker)
		{
			if (!IsEditing())
			{
				SetEditing(true);
				textBox.SetActive(true);
				InputLabel.SetActive(true);
				InputLabel.SetText($"{TypedText}|", (List<Discord.Entry>)null);
				if (worker.GetAssignedController() is Profiles.GamePadController && Statistics.GameApp.Profiler.TryRequestLobby(promptTitle, TypedText, IsReadOnly, MaxLength, OnTextEntered))
				{
					return;
				}
				lockedControllers[worker.EntityId] = worker.GetAssignedController();
			}
		}

		protected virtual void OnEditEnded()
		{
		}

		/// <summary>
		/// Drops the cursor from the label, stops every owned locked worker, clears the locks and
		/// calls the OnEditEnded hook; when not editing it returns at once, so a second call does
		/// nothing.
		/// </summary>
		protected virtual void EndEdit(Statistics.UpdateContext context, bool cancelled = false)
		{
			if (!IsEditing())
			{
				return;
			}
			InputLabel.SetText(TypedText, (List<Discord.Entry>)null);
			SetEditing(false);
			foreach (Worker worker in context.Input.GetUnits())
			{
				if (worker.IsOwner && lockedControllers.ContainsKey(worker.EntityId))
				{
					(worker as Game.Terrain.PhysicsBody).Thrust(Vector3.Zero);
				}
			}
			lockedControllers.Clear();
			OnEditEnded();
		}

		public virtual void Apply(Statistics.UpdateContext context)
		{
			// Prompt results are applied here, at the start of an update, not inside the callback.
			if (editFinished)
			{
				editFinished = false;
				if (pendingText != null)
				{
					InputLabel.SetText(pendingText, (List<Discord.Entry>)null);
					pendingText = null;
				}
				SetEditing(false);
				OnEditEnded();
			}
			Contracts.InputState input = Protocols.GameContext.GetCurrent().GetWorldState().FrameTimer;
			HashSet<Keys> pressedKeys = input.JustPressedKeys();
			// An eligible worker inside the label area activates both labels, and outside editing
			// Ctrl+C copies the current text; with no such worker the labels go inactive unless
			// editing.
			if (InputLabel.FindInside(context.Input.GetUnits(), (Worker candidate) => candidate.IsOwner && (!Protocols.GameContext.GetCurrent().GetDebugModeFlag() || candidate.GetAssignedController() is Layout.KeyboardController)) != null)
			{
				if (!IsEditing())
				{
					textBox.SetActive(true);
					InputLabel.SetActive(true);
					if ((input.IsKeyDown(Keys.LeftControl) || input.IsKeyDown(Keys.RightControl)) && pressedKeys.Contains(Keys.C))
					{
						CopyToClipboard();
					}
				}
			}
			else if (!IsEditing())
			{
				textBox.SetActive(false);
				InputLabel.SetActive(false);
			}
			Worker selectedWorker = InputLabel.FindPressed(context.Input.GetUnits(), (Worker candidate) => candidate.IsOwner && (!Protocols.GameContext.GetCurrent().GetDebugModeFlag() || candidate.GetAssignedController() is Layout.KeyboardController));
			if (selectedWorker != null)
			{
				TryEnterEdit(context, selectedWorker);
			}
			if (IsEditing())
			{
				// While editing, each controller's delay is set to 0 and the world state is
				// updated once per controller; after the locked workers are handled, every
				// controller gets a delay of 15.
				foreach (Callbacks.Controller controller in Protocols.GameContext.GetCurrent().GetWorldState().GetAll())
				{
					controller.StartDelay(0);
					Protocols.GameContext.GetCurrent().GetWorldState().Update(context.Time);
				}
				foreach (Worker worker in context.Input.GetUnits())
				{
					if (lockedControllers.ContainsKey(worker.EntityId))
					{
						(worker as Game.Terrain.PhysicsBody).Thrust(Vector3.Zero);
						// Holding TextInputBack on a locked worker's controller cancels editing.
						if (worker.GetAssignedController().IsHeld(Callbacks.ControllerState.Button.TextInputBack))
						{
							EndEdit(context, true);
						}
					}
				}
				foreach (Callbacks.Controller controller in Protocols.GameContext.GetCurrent().GetWorldState().GetAll())
				{
					controller.StartDelay(15);
				}
				bool capsOn = input.IsShiftDown();
				// Ctrl+V replaces the text only if the clipboard holds a valid seed, then ends
				// editing and skips this update's key handling; Ctrl+C copies and also skips it.
				if ((input.IsKeyDown(Keys.LeftControl) || input.IsKeyDown(Keys.RightControl)) && pressedKeys.Contains(Keys.V))
				{
					PasteSeed();
					EndEdit(context, false);
					return;
				}
				if ((input.IsKeyDown(Keys.LeftControl) || input.IsKeyDown(Keys.RightControl)) && pressedKeys.Contains(Keys.C))
				{
					CopySeed();
					return;
				}
				// Keys pressed this frame are handled in the set's enumeration order, and
				// Backspace or Delete stops the loop, so other keys pressed in the same frame are
				// dropped.
				foreach (Keys key in pressedKeys)
				{
					char keyChar = Callbacks.KeyRemapper.KeyToChar(key);
					if (key == Keys.Back)
					{
						Backspace(context);
						break;
					}
					if (key == Keys.Delete)
					{
						TypedText = "";
						InputLabel.SetText($"{TypedText}|", (List<Discord.Entry>)null);
						break;
					}
					// Letters follow Shift: with Shift down, "q" becomes "Q".
					if (keyChar >= 'a' && keyChar <= 'z')
					{
						string text = keyChar.ToString();
						AppendText(context, capsOn ? text.ToUpperInvariant() : text.ToLower());
					}
					else if (keyChar >= '0' && keyChar <= '9')
					{
						// Subtracting 48, the code of '0', turns the character into its digit
						// value.
						int digit = keyChar - 48;
						AppendText(context, digit.ToString());
					}
					else if (keyChar >= '`' && keyChar <= 'i')
					{
						int padDigit = keyChar - 96;
						AppendText(context, padDigit.ToString());
					}
					else if (keyChar == '+')
					{
						AppendText(context, "+");
					}
					else if (keyChar == '-')
					{
						AppendText(context, "-");
					}
					else if (key == Keys.OemPlus)
					{
						AppendText(context, "+");
					}
				}
			}
		}

		/// <summary>
		/// Accepts text no longer than MaxLength whose characters are ASCII letters or digits, '+'
		/// or '-'. "ab+1" passes, while null, text that is too long, or "é" (code 233, at least
		/// 128) fails.
		/// </summary>
		protected virtual bool IsValidSeed(string seed)
		{
			if (seed == null || seed.Length > MaxLength)
			{
				return false;
			}
			foreach (char character in seed)
			{
				if (!char.IsLetterOrDigit(character) || character >= 128)
				{
					switch (character)
					{
						case '+':
							break;
						case '-':
							break;
						default:
							return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the label text without trailing cursor characters, writes it to the clipboard,
		/// logs what is read back from the clipboard, and logs a message if writing failed.
		/// </summary>
		protected virtual void CopySeed()
		{
			string seed = InputLabel.GetText().TrimEnd("|".ToCharArray());
			bool copied = Statistics.GameApp.Telemetry.SetClipboardText(seed, Protocols.SkinKind.Default);
			Protocols.Log.Write(Statistics.GameApp.Telemetry.GetClipboardText(Protocols.SkinKind.Default), Protocols.Log.LogLevel.Info);
			if (!copied)
			{
				Protocols.Log.Write("Couldn't copy content to clipboard!", Protocols.Log.LogLevel.Info);
			}
		}

		protected virtual void CopyToClipboard()
		{
			CopySeed();
		}

		/// <summary>
		/// Valid clipboard text replaces both the label and TypedText; invalid text leaves both as
		/// they are and is only logged.
		/// </summary>
		protected virtual void PasteSeed()
		{
			string text = Statistics.GameApp.Telemetry.GetClipboardText(Protocols.SkinKind.Default);
			if (IsValidSeed(text))
			{
				InputLabel.SetText(text, (List<Discord.Entry>)null);
				TypedText = text;
			}
			else
			{
				Protocols.Log.Write("Couldn't get seed from clipboard!", Protocols.Log.LogLevel.Info);
			}
		}

		public override void Draw(Interop2.FrameContext frame)
		{
			base.Draw(frame);
			InputLabel.Draw(frame);
		}

		/// <summary>
		/// Callback from the platform prompt; it only records state for Apply to act on.
		/// </summary>
		private void OnTextEntered(bool accepted, string text)
		{
			editFinished = true;
			if (accepted)
			{
				TypedText = text;
				pendingText = TypedText;
			}
		}
	}
}
