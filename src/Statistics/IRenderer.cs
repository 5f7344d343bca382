using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Support;

namespace Statistics
{
	/// <summary>
	/// The stack of overlay screens, bottom first. Each frame every screen is updated from the
	/// top down: the topmost screen that is not leaving also gets LateUpdate (the input, unless
	/// it waits for PendingFrames), and every screen beneath a screen that is not a popup (or is a blocking one) is told it is covered; a screen that takes no input leaves it to the next. Screens are drawn
	/// from the bottom up. Removals take effect at EndFrame, so a screen that closes during its
	/// own update finishes that frame.
	/// </summary>
	public class IRenderer
	{
		/// <summary>
		/// Frames to come in which no screen gets input, e.g. while a world is built or after a
		/// button was rebound, so the press that caused it does nothing more.
		/// </summary>
		public int PendingFrames;

		/// <summary>
		/// 0 at full quality; above 0 (set by the low render qualities) effects are reduced.
		/// </summary>
		public static int DetailLevel;

		private readonly GraphicsDevice device;

		private readonly List<IScreen> screens = new List<IScreen>();

		private readonly List<IScreen> leaving = new List<IScreen>();

		public IRenderer(GraphicsDevice device)
		{
			this.device = device;
		}

		/// <summary>
		/// False for a context without graphics (a headless game).
		/// </summary>
		public bool IsEnabled()
		{
			return device != null;
		}

		public void AddScreen(IScreen screen)
		{
			// A screen added again while it was leaving stays, on top.
			if (leaving.Remove(screen))
			{
				screens.Remove(screen);
			}
			screen.ScreenManager = this;
			screen.Input = GameContext.GetCurrent().GetWorldState();
			screen.isCovered = false;
			// Screens drawn on top stay above the ones added after them.
			int index = screens.Count;
			while (!screen.drawOnTop && index > 0 && screens[index - 1].drawOnTop)
			{
				index--;
			}
			screens.Insert(index, screen);
			screen.Initialize();
		}

		public void RemoveScreen(IScreen screen)
		{
			if (screens.Contains(screen) && !leaving.Contains(screen))
			{
				leaving.Add(screen);
			}
		}

		/// <summary>
		/// Takes a screen off the stack at once without unloading it, so it can be added again
		/// as it was.
		/// </summary>
		public void HideScreen(IScreen screen)
		{
			screens.Remove(screen);
			leaving.Remove(screen);
		}

		public void ClearScreens()
		{
			foreach (IScreen screen in screens)
			{
				RemoveScreen(screen);
			}
		}

		/// <summary>
		/// Closes every popup screen (menus and dialogs) and keeps the screens beneath them.
		/// </summary>
		public void CloseMenus()
		{
			foreach (IScreen screen in screens.ToArray())
			{
				if (screen.IsPopup)
				{
					screen.ExitScreen();
				}
			}
		}

		/// <summary>
		/// The topmost screen that stays, or null.
		/// </summary>
		public IScreen GetScreen()
		{
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				if (!leaving.Contains(screens[i]))
				{
					return screens[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The topmost screen of type T that stays, or null.
		/// </summary>
		public T Find<T>() where T : IScreen
		{
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				if (screens[i] is T found && !leaving.Contains(found))
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// True while a screen fades in or out.
		/// </summary>
		public bool IsTransitioning()
		{
			foreach (IScreen screen in screens)
			{
				if (!leaving.Contains(screen) && (screen.GetState() == IScreen.ActionState.Running || screen.IsExiting()))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsReducedEffects()
		{
			return DetailLevel > 0;
		}

		/// <summary>
		/// True when the top screen is a popup shown over the screens beneath it, or while the
		/// world is shown in overview.
		/// </summary>
		public bool IsOverlayActive()
		{
			IScreen top = GetScreen();
			return overviewMode || (top != null && top.IsPopup);
		}

		private bool overviewMode;

		/// <summary>
		/// The world shown in overview is drawn blurred like the world under a popup; a level in
		/// play turns it off every frame.
		/// </summary>
		public void SetOverviewMode(bool value)
		{
			overviewMode = value;
		}

		/// <summary>
		/// Lays the panels out again for the new window size.
		/// </summary>
		public void OnResize()
		{
			foreach (IScreen screen in screens)
			{
				if (screen is OptInPanel panel)
				{
					panel.ResetFrame();
				}
			}
		}

		public void Update(GameTime gameTime)
		{
			bool inputTaken = PendingFrames > 0;
			if (PendingFrames > 0)
			{
				PendingFrames--;
			}
			bool covered = false;
			IScreen[] current = screens.ToArray();
			for (int i = current.Length - 1; i >= 0; i--)
			{
				IScreen screen = current[i];
				if (leaving.Contains(screen))
				{
					continue;
				}
				screen.isCovered = covered;
				screen.Update(gameTime);
				if (leaving.Contains(screen) || screen.IsExiting())
				{
					continue;
				}
				if (!inputTaken && screen.acceptsInput)
				{
					screen.LateUpdate(gameTime);
					inputTaken = true;
				}
				if (!screen.IsPopup || screen.isBlocking)
				{
					covered = true;
				}
			}
		}

		/// <summary>
		/// Unloads the screens removed during the frame.
		/// </summary>
		public void EndFrame()
		{
			while (leaving.Count > 0)
			{
				IScreen screen = leaving[0];
				leaving.RemoveAt(0);
				if (screens.Remove(screen))
				{
					screen.Unload();
				}
			}
		}

		/// <summary>
		/// Draws the screens that show, bottom first, to the back buffer.
		/// </summary>
		public void Draw(BlueprintRenderer renderer, GameTime gameTime)
		{
			device?.Clear(Color.Black);
			foreach (IScreen screen in screens.ToArray())
			{
				if (!leaving.Contains(screen) && screen.GetState() != IScreen.ActionState.Closed)
				{
					screen.Draw(null, renderer, gameTime);
				}
			}
			// A screen may leave one of its own targets set; the frame is shown from the back buffer.
			device?.SetRenderTarget(null);
		}
	}
}
