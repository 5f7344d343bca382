/*
 * Guesses the keyboard layout. If the key at the Q scancode reads as A, the layout is AZERTY.
 * Otherwise a Russian UI culture means JCUKEN, and anything else is QWERTY. The public Bindings
 * string is always empty. FindBinding names only the first key.
 */
namespace Interop2 {
    using Callbacks;
    using Contracts;
    using Microsoft.Xna.Framework;

    internal class KeyboardLayoutProvider : IKeyBindings {
        public string FindBinding(Microsoft.Xna.Framework.Input.Keys first, Microsoft.Xna.Framework.Input.Keys second) {
            return first.ToString();
        }

        public void AttachWindow(GameWindow gameWindow) {
        }

        public void ApplyWindowMode(bool enabled) {
        }

        public string Bindings() {
            return string.Empty;
        }

        KeyRemapper.Action2 IKeyBindings.Bindings() {
            // Uses the FNA scancode extension to see which key sits at the physical Q position.
            if (Microsoft.Xna.Framework.Input.Keyboard.GetKeyFromScancodeEXT(Microsoft.Xna.Framework.Input.Keys.Q) == Microsoft.Xna.Framework.Input.Keys.A) {
                return KeyRemapper.Action2.Azerty;
            }

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ru") {
                return KeyRemapper.Action2.Jcuken;
            }

            return KeyRemapper.Action2.Qwerty;
        }
    }
}
