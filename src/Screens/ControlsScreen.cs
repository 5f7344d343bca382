/*
 * Builds an empty, non-networked controls menu whose start handler returns to SettingsScreen.
 */
using Entities;
using Profiles;
using Scripting;
namespace Screens
{
    public class ControlsScreen : GameModeBase
    {
        public override void BuildItems()
        {
            SetModName("Controls");
            var menu = new MenuBuilder();
            menu.Attach(this);
            SetStartHandler((q, r) =>
            {
                NavigateTo(q, new SettingsScreen());
            }, false);
            SetNetworked(false);
        }

        public ControlsScreen() : base(Switch.Off)
        {
        }
    }
}
