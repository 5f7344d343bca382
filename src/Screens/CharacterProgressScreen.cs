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
		public CharacterProgressScreen() : base(Switch.Off)
		{
		}

		public override void BuildItems()
		{
			var menu = new MenuBuilder();
			menu.A(new Vector3(-3.5f, CNq, 0f));
			var grid = new CharacterGrid();
			menu.A(grid);
			// The unlock bar appears only while some available ids are still missing from the
			// filtered list.
			if (AssetLibrary.GetFilteredIds().Count < AssetLibrary.GetAvailableIds().Count)
			{
				menu.A(new UnlockProgressBar());
			}
			menu.A(this);
			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new ProgressMenuScreen());
			}, false);
			SetNetworked(false);
		}

		public override void NavigateTo(UpdateContext context, GameModeBase next)
		{
			// Before leaving, m() is called on entry 0 of aF and aF is cleared with b(). Entry 0
			// must exist at this point.
			context.Input.aF().A(0).m();
			context.Input.aF().b();
			base.NavigateTo(context, next);
		}
	}
}
