/*
 * Builds the controls menu with one vibration toggle that starts from GamePadController's current
 * state. Each toggle enables or disables the gamepad controller and stores the choice as the
 * boolean setting "rumble". The start handler returns to SettingsScreen.
 */
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
namespace Screens
{
    public class ControllerScreen : GameModeBase
    {
        public override void BuildItems()
        {
            SetModName("Controls");
            var menu = new MenuBuilder();

            var toggle = new ToggleButton(Strings.Instance.EnableVibration, GamePadController.IsEnabled(), (enabled, q, r) =>
            {
                GamePadController.SetEnabled(enabled);
                GameContext.GetCurrent().GetSettings().SetBool("rumble", enabled);
            }, Switch.On, true);

            menu.Add(toggle);

            menu.Attach(this);
            SetStartHandler((q, r) =>
            {
                NavigateTo(q, new SettingsScreen());
            }, false);
            SetNetworked(false);
        }

        public ControllerScreen() : base(Switch.Off)
        {
        }
    }
}
