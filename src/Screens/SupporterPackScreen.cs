/*
 * A mod menu screen with two toggles that store booleans under the settings keys "SombreroEnable"
 * and "SupporterWagon". Each toggle writes its value, then refreshes the hat sprite of every
 * worker on every session's TrackMap so the change shows at once. The start button leads to
 * SettingsScreen, and the screen is marked as not networked.
 */
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using GameSession = Scripting.GameSession;

namespace Screens
{
	public class SupporterPackScreen : GameModeBase
	{
		public override void BuildItems()
		{
			this.SetModName("SupporterPack");
			MenuBuilder menuList = new MenuBuilder();
			// The initial toggle state is read from settings and defaults to false when the key is
			// absent.
			menuList.Add(new ToggleButton(Strings.Instance.SombreroEnable, GameContext.GetCurrent().GetSettings().GetBool("SombreroEnable", false), delegate(bool b, UpdateContext o, Worker p)
			{
				GameContext.GetCurrent().GetSettings().SetBool("SombreroEnable", b);
				GameContext.GetCurrent().GetEntities().ForEach(delegate(GameSession maker)
				{
					maker.FindEntity<TrackMap>().GetUnits().ForEach(delegate(Worker shopObject)
					{
						// Null entries in the unit list are skipped before refreshing.
						if (shopObject != null)
						{
							shopObject.RefreshHatSprite();
						}
					});
				});
			}, Switch.On, true));
			// This toggle stores its own key but runs the same hat-sprite refresh as the toggle
			// above.
			menuList.Add(new ToggleButton(Strings.Instance.SupporterPackEnableWagon, GameContext.GetCurrent().GetSettings().GetBool("SupporterWagon", false), delegate(bool b, UpdateContext o, Worker p)
			{
				GameContext.GetCurrent().GetSettings().SetBool("SupporterWagon", b);
				GameContext.GetCurrent().GetEntities().ForEach(delegate(GameSession maker)
				{
					maker.FindEntity<TrackMap>().GetUnits().ForEach(delegate(Worker shopObject)
					{
						if (shopObject != null)
						{
							shopObject.RefreshHatSprite();
						}
					});
				});
			}, Switch.On, true));
			menuList.Attach(this);
			// The start button navigates to a new SettingsScreen.
			SetStartHandler(OpenSettings, false);
			SetNetworked(false);
		}

		public SupporterPackScreen()
			: base(Switch.Off)
		{
		}

		private void OpenSettings(UpdateContext context, Worker worker)
		{
			NavigateTo(context, new SettingsScreen());
		}
	}
}
