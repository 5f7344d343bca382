/*
 * Invisible navigation-enabled element that reports answers through callbacks. Opened fires on the
 * update where IsDirty turns on, tracked through wasActive, which Measure also refreshes. Accept
 * fires Confirmed and back or menu fires Cancelled; each calls MarkDirty when closeOnAnswer is
 * set. Update returns true only while IsDirty is set.
 */
using System;
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Statistics;

namespace Profiles
{
	public class MenuPrompt : LayoutElement
	{
		private bool closeOnAnswer;

		public Action<MenuPrompt> Opened;

		public Action<MenuPrompt> Cancelled;

		public Action<MenuPrompt> Confirmed;

		private bool wasActive;

		public MenuPrompt(bool closeOnAnswer = true)
		{
			this.EnableNavigation = true;
			this.closeOnAnswer = closeOnAnswer;
		}

		/// <summary>
		/// Records IsDirty at measure time, so a prompt that already has IsDirty set when laid out
		/// does not fire Opened.
		/// </summary>
		public override Vector2 Measure(LayoutContext context)
		{
			this.wasActive = this.IsDirty;
			return Vector2.Zero;
		}

		public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha)
		{
		}

		public override bool Update(GameTime gameTime, Controller controller)
		{
			base.Update(gameTime, controller);
			if (this.IsDirty && !this.wasActive)
			{
				this.Opened?.Invoke(this);
			}
			this.wasActive = this.IsDirty;
			if (this.IsDirty)
			{
				if (this.theme.IsPressed(ControllerState.Button.MenuAccept, false, true, controller))
				{
					this.theme.IsPressed(ControllerState.Button.MainAction, false, true, controller);
					this.Confirmed?.Invoke(this);
					if (this.closeOnAnswer)
					{
						this.MarkDirty();
					}
				}
				if (this.theme.IsPressed(ControllerState.Button.MenuBack, false, true, controller) || this.theme.IsPressed(ControllerState.Button.Menu, false, true, controller))
				{
					this.theme.IsPressed(ControllerState.Button.MainAction, false, true, controller);
					this.Cancelled?.Invoke(this);
					if (this.closeOnAnswer)
					{
						this.MarkDirty();
					}
				}
				return true;
			}
			return false;
		}
	}
}
