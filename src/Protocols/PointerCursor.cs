/*
 * Draws a bobbing pointer sprite at a world position and, while PressedButton is set, draws the
 * controller's frame for that button beside it. Update must run each frame: it restarts two
 * looping timers, one driving the bob and one stepping frameIndex.
 */
using Callbacks;
using Contracts;
using Discord;
using Microsoft.Xna.Framework;
using System;

namespace Protocols
{
	internal class PointerCursor
	{
		private Entry pointerSprite = GameContext.GetCurrent().GetScreenManager().LoadSettings("Pointer/Pointer");

		private Countdown bobTimer = new Countdown(0.5f, Priority.Low, null, false);

		private Countdown frameTimer = new Countdown(0.4f, Priority.Low, null, false);

		public bool AnimateSecondary = true;

		protected Vector3 ButtonOffset = new Vector3(0.2f, 0f, 2.5f);

		protected Vector3 PointerOffset = new Vector3(0.2f, 0f, 2f);

		private Controller controller;

		private int frameIndex;

		public ControllerState.Button PressedButton { get; set; }

		public Vector3 CursorPosition { get; set; }

		public PointerCursor(Controller q)
		{
			PressedButton = ControllerState.Button.None;
			CursorPosition = Vector3.Zero;
			frameTimer.Start();
			bobTimer.Start();
			controller = q;
		}

		public void Draw(OverlayRenderer q, GameTime r)
		{
			// An X of exactly 0 hides the cursor, so the Vector3.Zero set by the constructor draws
			// nothing until a position is set.
			if (CursorPosition.X != 0f)
			{
				if (PressedButton != ControllerState.Button.None)
				{
					int num = 0;
					if (PressedButton == ControllerState.Button.SecondaryAction && AnimateSecondary)
					{
						num = frameIndex % 10;
					}
					else
					{
						// frameIndex wraps at 5, so frame 0 shows for four 0.4 s ticks and frame 1
						// shows for one.
						num = ((frameIndex < 4) ? 0 : 1);
					}
					Entry q2 = controller.GetButtonBinding(PressedButton).GetFrame(num);
					q.DrawSpriteWorld(q2, CursorPosition + ButtonOffset, 0.01f, 1f, Flags2.Option1);
				}
				// The sine arc lifts the pointer from -0.1 at either end of the timer to 0.1
				// halfway through.
				float num2 = (float)Math.Sin(bobTimer.GetRemainingFraction() * Math.PI) * 0.2f - 0.1f;
				q.DrawSpriteWorld(pointerSprite, CursorPosition + PointerOffset + new Vector3(0f, 0f, num2), 0.01f, 1f, Flags2.Option1);
			}
		}

		public void Update(GameTime q)
		{
			bobTimer.Update(q);
			if (bobTimer.IsExpired)
			{
				bobTimer.Stop();
				bobTimer.Start();
			}
			frameTimer.Update(q);
			if (frameTimer.IsExpired)
			{
				frameTimer.Stop();
				frameTimer.Start();
				frameIndex++;
				if (PressedButton == ControllerState.Button.SecondaryAction && AnimateSecondary)
				{
					frameIndex %= 10;
				}
				else
				{
					frameIndex %= 5;
				}
			}
		}
	}
}
