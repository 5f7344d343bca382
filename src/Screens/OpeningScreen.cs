/*
 * Sets up the opening game mode with a menu and a wagons progress panel, and switches to the
 * progress menu screen when the start action fires.
 */
using System;
using Gameplay;
using Microsoft.Xna.Framework;

namespace Screens
{
	public class OpeningScreen : Entities.GameModeBase
	{
		public OpeningScreen() : base(Scripting.Switch.Off)
		{
		}

		public override void BuildItems()
		{
			Profiles.MenuBuilder menu = new Profiles.MenuBuilder();
			menu.Attach(this);
			WagonsPanel panel = new WagonsPanel();
			panel.Position2 = new Vector3(-6f, 3f, 0f);
			panel.Attach(this);
			// The start handler runs OpenProgressMenu, and the mode is marked as not networked.
			SetStartHandler(new Action<Statistics.UpdateContext, Worker>(OpenProgressMenu), false);
			SetNetworked(false);
		}

		public override void NavigateTo(Statistics.UpdateContext context, Entities.GameModeBase next)
		{
			// The first map part is destroyed and removed before the base switch to the
			// next mode.
			context.Input.GetMapParts()[0].Destroy();
			context.Input.GetMapParts().RemoveFirst();
			base.NavigateTo(context, next);
		}

		private void OpenProgressMenu(Statistics.UpdateContext context, Worker worker)
		{
			NavigateTo(context, new ProgressMenuScreen());
		}
	}
}
