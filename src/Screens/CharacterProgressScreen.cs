using Microsoft.Xna.Framework;

using Entities;
using Gameplay;
using Profiles;
using Scripting;
using Statistics;

namespace Screens
{
	public class CharacterProgressScreen : GameModeBase
	{
		/// <summary>
		/// Height of the menu origin; 0 puts it level with the other progress screens' menus.
		/// </summary>
		private float originY;

		public CharacterProgressScreen() : base(Switch.Off)
		{
		}

		public override void BuildItems()
		{
			var menu = new MenuBuilder();
			menu.Attach(new Vector3(-3.5f, originY, 0f));
			var grid = new CharacterGrid();
			menu.Add(grid);
			// The unlock bar appears only while some available ids are still missing from the
			// filtered list.
			if (AssetLibrary.GetFilteredIds().Count < AssetLibrary.GetAvailableIds().Count)
			{
				menu.Add(new UnlockProgressBar());
			}
			menu.Attach(this);
			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new ProgressMenuScreen());
			}, false);
			SetNetworked(false);
		}

		public override void NavigateTo(UpdateContext context, GameModeBase next)
		{
			// Before leaving, entry 0 of the map parts is destroyed and removed. Entry 0
			// must exist at this point.
			context.Input.GetMapParts()[0].Destroy();
			context.Input.GetMapParts().RemoveFirst();
			base.NavigateTo(context, next);
		}
	}
}
