/*
 * Keeps two snapshots, current and previous, of the keyboard and of eight gamepad slots, and
 * answers queries against them. Poll must run once per frame: it shifts current into previous and
 * reads fresh state. Edge queries such as WasKeyPressed and JustPressedKeys, and the stick filter,
 * compare the two snapshots. A player index below 0 means any pad. Setting Enabled to false makes
 * most queries report nothing pressed and zero sticks.
 */
using App.Contracts;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Contracts
{
	public class InputState
	{
		public const int MaxPlayers = 8;

		private KeyboardState currentKeyboard;

		private KeyboardState previousKeyboard;

		private const float StickDeadZone = 0.02f;

		private GamePadState[] previousGamePads = new GamePadState[8];

		private GamePadState[] currentGamePads = new GamePadState[8];

		public bool Enabled = true;

		public GamePadState[] GamePads()
		{
			return currentGamePads;
		}

		public void SetGamePads(GamePadState[] q)
		{
			currentGamePads = q;
		}

		/// <summary>
		/// Both snapshots start equal, so a key held since startup is not reported as newly pressed
		/// by the first Poll.
		/// </summary>
		public InputState()
		{
			for (int i = 0; i < 8; i++)
			{
				currentGamePads[i] = (previousGamePads[i] = GamePadHelper.GetState(i));
			}
			currentKeyboard = Keyboard.GetState();
			previousKeyboard = Keyboard.GetState();
		}

		/// <summary>
		/// Returns true when any slot connected or disconnected since the last Poll.
		/// </summary>
		public bool Poll()
		{
			bool result = false;
			for (int i = 0; i < 8; i++)
			{
				previousGamePads[i] = currentGamePads[i];
				currentGamePads[i] = GamePadHelper.GetState(i);
				result |= !(previousGamePads[i].IsConnected == currentGamePads[i].IsConnected);
			}
			previousKeyboard = currentKeyboard;
			currentKeyboard = Keyboard.GetState();
			return result;
		}

		/// <summary>
		/// With q below 0, scans slots 0 to 7 and returns the first nonzero left trigger, or 0 when
		/// none is pressed. Enabled is not checked here.
		/// </summary>
		public float LeftTrigger(int q)
		{
			if (q < 0)
			{
				for (int i = 0; i < 8; i++)
				{
					if (currentGamePads[i].Triggers.Left > 0f)
					{
						return currentGamePads[i].Triggers.Left;
					}
				}
				return 0f;
			}
			if (q < 8)
			{
				return currentGamePads[q].Triggers.Left;
			}
			throw new ArgumentException("Only four controllers supported", "gamePad");
		}

		public float RightTrigger(int q)
		{
			if (q < 0)
			{
				for (int i = 0; i < 8; i++)
				{
					if (currentGamePads[i].Triggers.Right > 0f)
					{
						return currentGamePads[i].Triggers.Right;
					}
				}
				return 0f;
			}
			if (q < 8)
			{
				return currentGamePads[q].Triggers.Right;
			}
			throw new ArgumentException("Only four controllers supported", "gamePad");
		}

		public bool IsConnected(int q)
		{
			if (0 <= q && q < 8)
			{
				return currentGamePads[q].IsConnected;
			}
			throw new ArgumentException("Only four controllers supported", "gamePad");
		}

		public bool IsButtonDown2(Buttons q, int r = -1)
		{
			if (!Enabled)
			{
				return false;
			}
			if (r < 0)
			{
				bool result = false;
				for (int i = 0; i < 8; i++)
				{
					if (currentGamePads[i].IsButtonDown(q))
					{
						result = true;
					}
				}
				return result;
			}
			if (r < 8)
			{
				return currentGamePads[r].IsButtonDown(q);
			}
			throw new ArgumentException("Only four players/controllers supported", "player");
		}

		public bool IsButtonUp2(Buttons q, int r = -1)
		{
			if (!Enabled)
			{
				return false;
			}
			// With r below 0, one slot reporting the button up is enough for true, even while
			// another slot holds it down.
			if (r < 0)
			{
				bool result = false;
				for (int i = 0; i < 8; i++)
				{
					if (currentGamePads[i].IsButtonUp(q))
					{
						result = true;
					}
				}
				return result;
			}
			if (r < 8)
			{
				return currentGamePads[r].IsButtonUp(q);
			}
			throw new ArgumentException("Only four players/controllers supported", "player");
		}

		/// <summary>
		/// Each axis passes only when (current - 0.02 &lt; 0) equals (previous + 0.02 &lt; 0).
		/// Examples: current 0.5 after 0.5 gives false and false, so it is kept; current 0.01 gives
		/// true against false, so 0; current 0.5 after -0.5 gives false against true, so 0 for that
		/// frame.
		/// </summary>
		public Vector2 LeftStick(int q = -1)
		{
			if (!Enabled)
			{
				return Vector2.Zero;
			}
			Vector2 result = GetLeftStickRaw(q);
			Vector2 result2 = GetLeftStickRaw(q, old: true);
			float x = ((result.X - StickDeadZone < 0f == result2.X + StickDeadZone < 0f) ? result.X : 0f);
			float y = ((result.Y - StickDeadZone < 0f == result2.Y + StickDeadZone < 0f) ? result.Y : 0f);
			return new Vector2(x, y);
		}

		/// <summary>
		/// With q below 0, each snapshot returns its own first pad with a nonzero stick, so current
		/// and previous can come from different slots.
		/// </summary>
		private Vector2 GetLeftStickRaw(int q = -1, bool old = false)
		{
			if (!Enabled)
			{
				return Vector2.Zero;
			}
			GamePadState[] array = currentGamePads;
			if (old)
			{
				array = previousGamePads;
			}
			if (q < 0)
			{
				for (int i = 0; i < 8; i++)
				{
					if (array[i].ThumbSticks.Left != Vector2.Zero)
					{
						return array[i].ThumbSticks.Left;
					}
				}
				return Vector2.Zero;
			}
			if (q < 8)
			{
				return array[q].ThumbSticks.Left;
			}
			throw new ArgumentException("Only four players/controllers supported", "player");
		}

		public Vector2 RightStick(int q = -1)
		{
			if (!Enabled)
			{
				return Vector2.Zero;
			}
			Vector2 result = GetRightStickRaw(q);
			Vector2 result2 = GetRightStickRaw(q, old: true);
			float x = ((result.X - StickDeadZone < 0f == result2.X + StickDeadZone < 0f) ? result.X : 0f);
			float y = ((result.Y - StickDeadZone < 0f == result2.Y + StickDeadZone < 0f) ? result.Y : 0f);
			return new Vector2(x, y);
		}

		private Vector2 GetRightStickRaw(int q = -1, bool old = false)
		{
			if (!Enabled)
			{
				return Vector2.Zero;
			}
			GamePadState[] array = currentGamePads;
			if (old)
			{
				array = previousGamePads;
			}
			if (q < 0)
			{
				for (int i = 0; i < 8; i++)
				{
					if (array[i].ThumbSticks.Right != Vector2.Zero)
					{
						return array[i].ThumbSticks.Right;
					}
				}
				return Vector2.Zero;
			}
			if (q < 8)
			{
				return array[q].ThumbSticks.Right;
			}
			throw new ArgumentException("Only four players/controllers supported", "player");
		}

		public bool IsKeyDown(Keys q)
		{
			if (!Enabled)
			{
				return false;
			}
			// While RightAlt is down, LeftControl reads as up, both here and in IsKeyUp.
			if (q == Keys.LeftControl && currentKeyboard.IsKeyDown(Keys.RightAlt))
			{
				return false;
			}
			return currentKeyboard.IsKeyDown(q);
		}

		public bool IsKeyUp(Keys q)
		{
			if (!Enabled)
			{
				return false;
			}
			if (q == Keys.LeftControl && currentKeyboard.IsKeyDown(Keys.RightAlt))
			{
				return true;
			}
			return currentKeyboard.IsKeyUp(q);
		}

		/// <summary>
		/// True in the frame a key goes down: down now, up in the previous snapshot.
		/// </summary>
		public bool WasKeyPressed(Keys q)
		{
			// The RightAlt rule of IsKeyDown is not applied here.
			return Enabled && currentKeyboard.IsKeyDown(q) && previousKeyboard.IsKeyUp(q);
		}

		/// <summary>
		/// Builds a fresh set of keys that are down now but were not down in the previous snapshot.
		/// LeftControl is dropped only when RightAlt is newly pressed in the same frame.
		/// </summary>
		public HashSet<Keys> JustPressedKeys()
		{
			if (!Enabled)
			{
				return new HashSet<Keys>();
			}
			HashSet<Keys> hashSet = new HashSet<Keys>();
			Keys[] pressedKeys = currentKeyboard.GetPressedKeys();
			foreach (Keys item in pressedKeys)
			{
				hashSet.Add(item);
			}
			pressedKeys = previousKeyboard.GetPressedKeys();
			foreach (Keys item2 in pressedKeys)
			{
				hashSet.Remove(item2);
			}
			if (hashSet.Contains(Keys.RightAlt) && hashSet.Contains(Keys.LeftControl))
			{
				hashSet.Remove(Keys.LeftControl);
			}
			return hashSet;
		}

		public bool IsShiftDown()
		{
			return IsKeyDown(Keys.LeftShift) || IsKeyDown(Keys.RightShift);
		}
	}
}
