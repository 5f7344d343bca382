/*
 * A chat panel entity that switches in and out of a typing mode from controller buttons and draws
 * an input box and a message history in the bottom-right corner of the viewport. Sending creates a
 * ChatMessage child through Say. That child later adds itself to the messages list through
 * AddMessage, and Draw reads that list. Draw measures every line, including the player body-sprite
 * icons placed before it, to size both boxes. Serialize writes only the slot.
 */
using System.Collections.Generic;
using Callbacks;
using Contracts;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;

namespace Entities
{
	public sealed class ChatBox : Context, Rendering.IEventListener, IMovement, IUpdatable
	{
		/// <summary>
		/// Starts with one message added by the constructor; every later entry arrives through
		/// AddMessage.
		/// </summary>
		private List<ChatMessage> messages = new List<ChatMessage>();

		/// <summary>
		/// Margin and padding are fractions of the viewport width on both axes; for example, 0.0177
		/// on a 1920-wide viewport gives about 34 pixels.
		/// </summary>
		private Vector2 margin = new Vector2(0.0177f, 0.0177f);

		private Vector2 padding = new Vector2(0.0059f, 0.0059f);

		/// <summary>
		/// Scaled by the viewport height in Draw; it is the vertical gap between the history box
		/// and the input box.
		/// </summary>
		private const float LineGap = 0.0059f;

		private bool isTyping;

		/// <summary>
		/// Holds the placeholder while not typing, so Draw shows the hint inside the input box.
		/// </summary>
		private string inputText;

		private string placeholderText;

		private const int IconSpacing = 2;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.Append((Sender)Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public ChatBox()
			: base(Switch.On)
		{
			messages.Add(new ChatMessage(this, "test!"));
			placeholderText = "Press c to chat";
			inputText = placeholderText;
		}

		/// <summary>
		/// Backspace characters remove the last input character and any other character is
		/// appended. Then, depending on the current state, open, send or close is checked, and each
		/// of them flips isTyping.
		/// </summary>
		public void Apply(UpdateContext context)
		{
			if (isTyping)
			{
				string text = "";
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					if (c == '\b')
					{
						if (inputText.Length > 0)
						{
							inputText = inputText.Remove(inputText.Length - 1);
						}
					}
					else
					{
						inputText += c;
					}
				}
			}
			if (!isTyping && GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.ChatOpen, false, true, null))
			{
				isTyping = !isTyping;
				// Opening clears the placeholder so typing starts from empty text.
				inputText = string.Empty;
			}
			else if (isTyping && GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.ChatSend, false, true, null))
			{
				isTyping = !isTyping;
				// Empty input is dropped on send, so no blank message is created.
				if (inputText != string.Empty)
				{
					Say(inputText);
				}
				inputText = placeholderText;
			}
			else if (isTyping && GameContext.GetCurrent().GetWorldState().IsPressed(ControllerState.Button.ChatClose, false, true, null))
			{
				isTyping = !isTyping;
				inputText = placeholderText;
			}
		}

		/// <summary>
		/// The message becomes a child rather than a list entry; it shows in the history only after
		/// its own Resize calls AddMessage.
		/// </summary>
		public void Say(string text)
		{
			base.AddChild(new ChatMessage(this, text));
		}

		public void AddMessage(ChatMessage message)
		{
			messages.Add(message);
		}

		/// <summary>
		/// Computes the same width as MeasurePlayerIcons for the same arguments; position is a
		/// by-value copy that is advanced per matching worker.
		/// </summary>
		private int LayoutPlayerIcons(FrameContext frame, int playerIndex, Vector2 position, float iconHeight)
		{
			int count = 0;
			float totalWidth = 0f;
			foreach (Worker worker in frame.Input.GetUnits())
			{
				if (playerIndex == (int)worker.Slots)
				{
					float scale = iconHeight / worker.GetBodySprite().GetHeight();
					position.X += worker.GetBodySprite().GetWidth() * scale + 2f;
					totalWidth += worker.GetBodySprite().GetWidth() * scale;
					count++;
				}
			}
			if (count == 0)
			{
				return 0;
			}
			return (int)totalWidth + (count - 1) * 2;
		}

		/// <summary>
		/// Each worker whose Slots equals playerIndex adds its sprite width scaled to iconHeight,
		/// plus 2 pixels between icons. For example, two 16x32 sprites at iconHeight 8 give a scale
		/// of 0.25 and widths of 4, so 4 + 4 + 1*2 = 10. No match returns 0.
		/// </summary>
		private int MeasurePlayerIcons(FrameContext frame, int playerIndex, float iconHeight)
		{
			int count = 0;
			float totalWidth = 0f;
			foreach (Worker worker in frame.Input.GetUnits())
			{
				if (playerIndex == (int)worker.Slots)
				{
					float scale = iconHeight / worker.GetBodySprite().GetHeight();
					totalWidth += worker.GetBodySprite().GetWidth() * scale;
					count++;
				}
			}
			if (count == 0)
			{
				return 0;
			}
			return (int)totalWidth + (count - 1) * 2;
		}

		public void Draw(FrameContext frame)
		{
			float screenWidth = frame.Input2.ViewportWidth;
			float screenHeight = frame.Input2.ViewportHeight;
			SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
			// -1 when no screen is active; a worker only gets an icon if its Slots matches this
			// index.
			int activePlayer = ((GameApp.GetActiveScreen() != null) ? GameApp.GetActiveScreen().GetLocalPlayerIndex() : (-1));
			float padX = padding.X * screenWidth;
			float padY = padding.Y * screenWidth;
			font.MeasureString("abc");
			font.MeasureString("abcg");
			// Text is drawn at scale 0.2, so it is measured with the same factor.
			Vector2 boxSize = font.MeasureString(inputText) * 0.2f;
			boxSize.X += MeasurePlayerIcons(frame, activePlayer, boxSize.Y) + padX;
			float historyHeight = 0f;
			foreach (ChatMessage message in messages)
			{
				Vector2 lineSize = font.MeasureString(message.Text) * 0.2f;
				lineSize.X += MeasurePlayerIcons(frame, message.Slots.GetOrDefault2(-1, message), lineSize.Y) + padX;
				// Vector2.Max works per component, so the width becomes the widest line and the
				// height becomes the tallest line; that height is used as the uniform line step
				// below.
				boxSize = Vector2.Max(boxSize, lineSize);
				historyHeight += lineSize.Y + 2f * padY;
			}
			float boxWidth = boxSize.X + 2f * padX;
			float boxHeight = boxSize.Y + 2f * padY;
			// Subtracting the width and height anchors the box to the bottom-right corner, inset
			// by the margin.
			float boxX = screenWidth - margin.X * screenWidth - boxWidth;
			float boxY = screenHeight - margin.Y * screenWidth - boxHeight;
			frame.Input2.Batcher.DrawRectangleAt((int)boxX, (int)boxY, (int)boxWidth, (int)boxHeight, Vector2.Zero, Color.Black * 0.3f);
			int iconsWidth = LayoutPlayerIcons(frame, activePlayer, new Vector2(boxX + padX, boxY + padY), boxSize.Y);
			frame.Input2.Batcher.DrawStringAligned(inputText, new Vector2(boxX + padX + (float)iconsWidth + padX, boxY + padY), Vector2.Zero, font, 0.2f, Axis.Option0);
			// The history box sits directly above the input box, separated by LineGap times the
			// screen height.
			Vector2 linePosition = new Vector2(boxX, boxY - historyHeight - LineGap * screenHeight);
			frame.Input2.Batcher.DrawRectangleAt((int)linePosition.X, (int)linePosition.Y, (int)boxWidth, (int)historyHeight, Vector2.Zero, Color.Black * 0.3f);
			linePosition.X += padX;
			foreach (ChatMessage message2 in messages)
			{
				linePosition.Y += padY;
				iconsWidth = 0;
				iconsWidth = LayoutPlayerIcons(frame, message2.Slots.GetOrDefault2(-1, message2), linePosition, boxSize.Y);
				frame.Input2.Batcher.DrawStringAligned(message2.Text, linePosition + new Vector2(iconsWidth + padX, 0f), Vector2.Zero, font, 0.2f, Axis.Option0);
				linePosition.Y += boxSize.Y + padY;
			}
		}
	}
}
