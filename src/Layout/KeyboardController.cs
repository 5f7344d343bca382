/*
 * Turns keyboard keys, mapped through a per-slot KeyRemapper, into controller input. The Primary
 * slot is the whole keyboard; splitting it yields the Secondary and Alternate slots, which report
 * themselves as halves. Each Update reads the pressed logical buttons, builds a stick vector from
 * the four game directions and writes both into one reused state.
 */
using Callbacks;
using Contracts;
using Entities;
using Microsoft.Xna.Framework;
using Protocols;
using Statistics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Layout
{
    public class KeyboardController : Controller
    {
        private float pressure;

        private KeyRemapper Inputs;

        private KeyboardSlot slot;

        /// <summary>
        /// True for the Secondary and Alternate slots; IsConnected returns the inverse.
        /// </summary>
        private bool isSplit;

        private ControllerState Replayable = new ControllerState(ControllerState.Button.None, 0f, Vector2.Zero);

        public override bool CanSplit()
        {
            return true;
        }

        public override float GetPressure()
        {
            return pressure;
        }

        public override void SetPressure(float value)
        {
            pressure = value;
        }

        public override bool IsSplit()
        {
            return isSplit;
        }

        public override bool IsConnected()
        {
            return !isSplit;
        }

        public KeyboardController(KeyboardSlot playerIndex)
        {
            // Bindings come from the saved preferences for this slot. A keyboard created while a
            // scene is loading starts disabled and wakes on its first key press in Update.
            KeyRemapper.Action2 layout = GameApp.Preferences.Bindings();
            Inputs = KeyRemapper.Create(layout, playerIndex, null).Load();
            slot = playerIndex;
            isSplit = playerIndex != KeyboardSlot.Primary;
            SetEnabled(!GameApp.IsSceneLoading());
        }

        public KeyboardController() : this(KeyboardSlot.Primary)
        {
        }

        public override string Describe()
        {
            return "Keyboard_" + Inputs.Name;
        }

        public override bool IsUsable()
        {
            return base.IsUsable();
        }

        public override ControllerState GetState()
        {
            return Replayable;
        }

        protected override void Update(GameTime gameTime, InputState globlaInputs)
        {
            // Pressure is always passed as 0, so SetPressure never reaches the state.
            float num = 0f;
            ControllerState.Button buttons = Inputs.GetPressedButton(globlaInputs);
            // While disabled, frames with no bound key are ignored. The first key re-enables the
            // keyboard and clears the track map of the GameModeBase found on the last entity, if
            // there is one.
            if (!IsEnabled())
            {
                if (buttons == ControllerState.Button.None)
                {
                    return;
                }
                SetEnabled(true);
                GameContext.GetCurrent().GetEntities().LastOrDefault()?.FindEntity<GameModeBase>()?.SetTrackMap(null);
            }
            // Opposite keys cancel and the vector is not normalized. GameRight with GameUp gives
            // (1, 1), length about 1.41, while GameLeft with GameRight gives X = 0.
            Vector2 vector = new Vector2(0f, 0f);
            if (buttons.HasFlag(ControllerState.Button.GameRight))
            {
                vector.X++;
            }
            if (buttons.HasFlag(ControllerState.Button.GameLeft))
            {
                vector.X--;
            }
            if (buttons.HasFlag(ControllerState.Button.GameUp))
            {
                vector.Y++;
            }
            if (buttons.HasFlag(ControllerState.Button.GameDown))
            {
                vector.Y--;
            }
            Replayable.Update(buttons, num, vector, vector, gameTime, false);
        }

        protected override void Reset()
        {
        }

        /// <summary>
        /// The slot is the key, so equality works per slot, while GetId returns 9 for every
        /// keyboard.
        /// </summary>
        public override object GetKey()
        {
            return slot;
        }

        public override int GetId()
        {
            return 9;
        }

        public override void Rumble(float strength, float duration)
        {
        }

        protected override void CreateSplit(out Controller out1, out Controller out2)
        {
            out1 = new KeyboardController(KeyboardSlot.Secondary);
            out2 = new KeyboardController(KeyboardSlot.Alternate);
        }

        public override void Poll()
        {
            Inputs?.ResetDefaults(true);
        }

        /// <summary>
        /// A two-letter code of "ru" gives Jcuken. Only the exact name fr-FR gives Azerty, so fr-CA
        /// or fr-BE stay Qwerty.
        /// </summary>
        public static KeyRemapper.Action2 GetKeyboardLayout(CultureInfo ci)
        {
            string name = ci.Name;
            string iSOLanguageName = ci.TwoLetterISOLanguageName;
            KeyRemapper.Action2 result = KeyRemapper.Action2.Qwerty;
            if (iSOLanguageName == "ru")
            {
                return KeyRemapper.Action2.Jcuken;
            }
            if (result == KeyRemapper.Action2.Qwerty && name == "fr-FR")
            {
                result = KeyRemapper.Action2.Azerty;
            }
            return result;
        }

        public override SpriteAnimation GetButtonBinding(ControllerState.Button button)
        {
            return Inputs.GetButtonLabel(button);
        }

        public override List<SpriteAnimation> GetButtonBindings(ControllerState.Button button)
        {
            return Inputs.GetKeyLabels(button);
        }

        public override void BindAction(ControllerState.Button buttons, bool unbind, Action onDone)
        {
            Inputs.BindButton(buttons, unbind, onDone);
        }

        public enum KeyboardSlot
        {
            Primary,
            Secondary,
            Alternate
        }
    }
}
