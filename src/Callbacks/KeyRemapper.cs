/*
 * Keeps one keyboard slot's mapping from game buttons to keys, plus the reverse mapping, and turns
 * the keys held each frame into one combined button value. ResetDefaults fills in the slot's
 * default bindings with change tracking off, then starts tracking. Later edits from Load,
 * BindButton or GetPressedButton are recorded, and Save writes only those buttons to the slot's
 * file, one 'Button Key Key' line each. Every change to buttonKeys must be followed by
 * RebuildKeyIndex, because GetPressedButton reads only the reverse index. Rebinding takes two
 * steps: BindButton marks a pending button, and the next single fresh key press that
 * GetPressedButton sees is added to it. Key icons come from asking SDL which keycode each physical
 * key produces under the current keyboard layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Contracts;
using Discord;
using Microsoft.Xna.Framework.Input;
using Profiles;
using Protocols;
using Statistics;
using static SDL2.SDL;
using Button = Callbacks.ControllerState.Button;
using KeyboardSlot = Layout.KeyboardController.KeyboardSlot;


namespace Callbacks
{
    /// <summary>
    /// Holds the bindings for one keyboard slot. An instance made by the constructor alone has no
    /// change set. ResetDefaults, which Create calls, must run before Load, BindButton or
    /// GetPressedButton, because those add to changedButtons without checking it for null.
    /// </summary>
    public class KeyRemapper
    {
        /// <summary>
        /// Keyboard layout choice passed to the constructor and to Create, and kept in the public
        /// Layout field.
        /// </summary>
        public enum Action2
        {
            Qwerty,
            Azerty,
            Jcuken,
            Layout3,
            Layout4,
            Layout5,
            Layout6,
        }
        /// <summary>
        /// Names of the files that hold saved overrides. GetFileName picks one by slot, so slots
        /// sharing a keyboard keep separate files.
        /// </summary>
        const string LeftFileName = "keyboardremapleft.txt";
        const string RightFileName = "keyboardremapright.txt";
        const string SingleFileName = "keyboardremapsingle.txt";
        /// <summary>
        /// Set only by the constructor. Create builds it as "KB" followed by the slot's enum name,
        /// e.g. "KBPrimary".
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Main record of the bindings: each button's keys, in order. GetButtonLabel shows the
        /// first key. A combined value such as Emoji1 | EmojiModifier is stored as its own entry,
        /// so a single key can fire a pair of buttons.
        /// </summary>
        private Dictionary<Button, List<Keys>> buttonKeys = new Dictionary<Button, List<Keys>>();
        /// <summary>
        /// Reverse of buttonKeys, built only by RebuildKeyIndex. One key can map to several
        /// buttons. It goes stale after any change to buttonKeys until it is rebuilt.
        /// </summary>
        private Dictionary<Keys, List<Button>> keyButtons = new Dictionary<Keys, List<Button>>();
        /// <summary>
        /// Buttons changed since tracking began; Save writes only these. It is null while
        /// ResetDefaults installs the defaults, so those calls leave no record.
        /// </summary>
        private HashSet<Button> changedButtons;
        /// <summary>
        /// The button waiting for a key during interactive rebinding. Button.None here means no
        /// rebinding is in progress.
        /// </summary>
        private Button pendingButton;
        /// <summary>
        /// Runs once the pending rebinding ends, whether a new key was added or the pressed key was
        /// already bound.
        /// </summary>
        private Action pendingCallback;
        public Action2 Layout;
        /// <summary>
        /// Chooses both the default set in ResetDefaults and the save file in GetFileName.
        /// </summary>
        public KeyboardSlot Slot;
        /// <summary>
        /// Only stores the three values. Both maps start empty and change tracking stays off until
        /// ResetDefaults runs.
        /// </summary>
        public KeyRemapper(string q, Action2 r, KeyboardSlot s)
        {
            this.Name = q;
            this.Layout = r;
            this.Slot = s;
        }
        /// <summary>
        /// Replaces a button's key list with a new list copied from keys; it does not append. It
        /// records the button if tracking is on and returns this so defaults can be chained. It
        /// does not touch keyButtons, so RebuildKeyIndex must follow before input is read.
        /// </summary>
        public KeyRemapper SetButtonKeys(Button q, params Keys[] keys)
        {
            HashSet<Button> set = this.changedButtons;
            // The null-conditional call means calls made while changedButtons is null, as during
            // ResetDefaults, are not recorded.
            set?.Add(q);
            this.buttonKeys[q] = new List<Keys>(keys);
            return this;
        }
        /// <summary>
        /// Starts a new empty change set and drops any earlier one. ResetDefaults calls this last,
        /// so the defaults themselves are never written out by Save.
        /// </summary>
        public KeyRemapper BeginChangeTracking()
        {
            this.changedButtons = new HashSet<Button>();
            return this;
        }
        /// <summary>
        /// Rebuilds the reverse index from scratch: it lists every (button, key) pair and groups
        /// the pairs by key. For example, MenuAccept {Space, Enter} and Join {Space} give Space
        /// -&gt; MenuAccept, Join and Enter -&gt; MenuAccept. A button with an empty list adds no
        /// pairs, so no key can fire it afterwards.
        /// </summary>
        public void RebuildKeyIndex()
        {
            this.keyButtons = (from pair in (from kvp in this.buttonKeys
                                             from key in kvp.Value
                                             select new
                                             {
                                                 Key = key,
                                                 Button = kvp.Key
                                             })
                               group pair.Button by pair.Key).ToDictionary((IGrouping<Keys, Button> grouping) => grouping.Key, (IGrouping<Keys, Button> grouping) => grouping.ToList<Button>());
        }
        /// <summary>
        /// Maps a slot to its file. Primary uses the single file, Secondary the left file and
        /// Alternate the right file. Any other slot value falls back to the single file.
        /// </summary>
        string GetFileName(KeyboardSlot q)
        {
            if (q == KeyboardSlot.Primary)
            {
                return SingleFileName;
            }
            if (q == KeyboardSlot.Secondary)
            {
                return LeftFileName;
            }
            if (q != KeyboardSlot.Alternate)
            {
                return SingleFileName;
            }
            return RightFileName;
        }
        /// <summary>
        /// Returns the character that SDL gives the physical key under the active layout, cast
        /// directly from the keycode to char. A key missing from KeyScancodes yields a space.
        /// </summary>
        public static char KeyToChar(Keys q)
        {
            SDL_Scancode scancode;
            if (!KeyScancodes.TryGetValue((int)q, out scancode))
            {
                return ' ';
            }
            return (char)SDL_GetKeyFromScancode(scancode);
        }
        /// <summary>
        /// Lookup from a Keys member's integer value (callers cast with (int)) to the SDL scancode
        /// for the same physical key. A key missing here gets a space from KeyToChar and the DEBUG
        /// icon from GetKeyIcon, and for that reason GetPressedButton will not bind it.
        /// </summary>
        private static Dictionary<int, SDL_Scancode> KeyScancodes = new Dictionary<int, SDL_Scancode>
        {
            {
                65,
                SDL_Scancode.SDL_SCANCODE_A
            },
            {
                66,
                SDL_Scancode.SDL_SCANCODE_B
            },
            {
                67,
                SDL_Scancode.SDL_SCANCODE_C
            },
            {
                68,
                SDL_Scancode.SDL_SCANCODE_D
            },
            {
                69,
                SDL_Scancode.SDL_SCANCODE_E
            },
            {
                70,
                SDL_Scancode.SDL_SCANCODE_F
            },
            {
                71,
                SDL_Scancode.SDL_SCANCODE_G
            },
            {
                72,
                SDL_Scancode.SDL_SCANCODE_H
            },
            {
                73,
                SDL_Scancode.SDL_SCANCODE_I
            },
            {
                74,
                SDL_Scancode.SDL_SCANCODE_J
            },
            {
                75,
                SDL_Scancode.SDL_SCANCODE_K
            },
            {
                76,
                SDL_Scancode.SDL_SCANCODE_L
            },
            {
                77,
                SDL_Scancode.SDL_SCANCODE_M
            },
            {
                78,
                SDL_Scancode.SDL_SCANCODE_N
            },
            {
                79,
                SDL_Scancode.SDL_SCANCODE_O
            },
            {
                80,
                SDL_Scancode.SDL_SCANCODE_P
            },
            {
                81,
                SDL_Scancode.SDL_SCANCODE_Q
            },
            {
                82,
                SDL_Scancode.SDL_SCANCODE_R
            },
            {
                83,
                SDL_Scancode.SDL_SCANCODE_S
            },
            {
                84,
                SDL_Scancode.SDL_SCANCODE_T
            },
            {
                85,
                SDL_Scancode.SDL_SCANCODE_U
            },
            {
                86,
                SDL_Scancode.SDL_SCANCODE_V
            },
            {
                87,
                SDL_Scancode.SDL_SCANCODE_W
            },
            {
                88,
                SDL_Scancode.SDL_SCANCODE_X
            },
            {
                89,
                SDL_Scancode.SDL_SCANCODE_Y
            },
            {
                90,
                SDL_Scancode.SDL_SCANCODE_Z
            },
            {
                48,
                SDL_Scancode.SDL_SCANCODE_0
            },
            {
                49,
                SDL_Scancode.SDL_SCANCODE_1
            },
            {
                50,
                SDL_Scancode.SDL_SCANCODE_2
            },
            {
                51,
                SDL_Scancode.SDL_SCANCODE_3
            },
            {
                52,
                SDL_Scancode.SDL_SCANCODE_4
            },
            {
                53,
                SDL_Scancode.SDL_SCANCODE_5
            },
            {
                54,
                SDL_Scancode.SDL_SCANCODE_6
            },
            {
                55,
                SDL_Scancode.SDL_SCANCODE_7
            },
            {
                56,
                SDL_Scancode.SDL_SCANCODE_8
            },
            {
                57,
                SDL_Scancode.SDL_SCANCODE_9
            },
            {
                96,
                SDL_Scancode.SDL_SCANCODE_KP_0
            },
            {
                97,
                SDL_Scancode.SDL_SCANCODE_KP_1
            },
            {
                98,
                SDL_Scancode.SDL_SCANCODE_KP_2
            },
            {
                99,
                SDL_Scancode.SDL_SCANCODE_KP_3
            },
            {
                100,
                SDL_Scancode.SDL_SCANCODE_KP_4
            },
            {
                101,
                SDL_Scancode.SDL_SCANCODE_KP_5
            },
            {
                102,
                SDL_Scancode.SDL_SCANCODE_KP_6
            },
            {
                103,
                SDL_Scancode.SDL_SCANCODE_KP_7
            },
            {
                104,
                SDL_Scancode.SDL_SCANCODE_KP_8
            },
            {
                105,
                SDL_Scancode.SDL_SCANCODE_KP_9
            },
            {
                254,
                SDL_Scancode.SDL_SCANCODE_KP_CLEAR
            },
            {
                110,
                SDL_Scancode.SDL_SCANCODE_KP_DECIMAL
            },
            {
                111,
                SDL_Scancode.SDL_SCANCODE_KP_DIVIDE
            },
            {
                106,
                SDL_Scancode.SDL_SCANCODE_KP_MULTIPLY
            },
            {
                109,
                SDL_Scancode.SDL_SCANCODE_KP_MINUS
            },
            {
                107,
                SDL_Scancode.SDL_SCANCODE_KP_PLUS
            },
            {
                112,
                SDL_Scancode.SDL_SCANCODE_F1
            },
            {
                113,
                SDL_Scancode.SDL_SCANCODE_F2
            },
            {
                114,
                SDL_Scancode.SDL_SCANCODE_F3
            },
            {
                115,
                SDL_Scancode.SDL_SCANCODE_F4
            },
            {
                116,
                SDL_Scancode.SDL_SCANCODE_F5
            },
            {
                117,
                SDL_Scancode.SDL_SCANCODE_F6
            },
            {
                118,
                SDL_Scancode.SDL_SCANCODE_F7
            },
            {
                119,
                SDL_Scancode.SDL_SCANCODE_F8
            },
            {
                120,
                SDL_Scancode.SDL_SCANCODE_F9
            },
            {
                121,
                SDL_Scancode.SDL_SCANCODE_F10
            },
            {
                122,
                SDL_Scancode.SDL_SCANCODE_F11
            },
            {
                123,
                SDL_Scancode.SDL_SCANCODE_F12
            },
            {
                124,
                SDL_Scancode.SDL_SCANCODE_F13
            },
            {
                125,
                SDL_Scancode.SDL_SCANCODE_F14
            },
            {
                126,
                SDL_Scancode.SDL_SCANCODE_F15
            },
            {
                127,
                SDL_Scancode.SDL_SCANCODE_F16
            },
            {
                128,
                SDL_Scancode.SDL_SCANCODE_F17
            },
            {
                129,
                SDL_Scancode.SDL_SCANCODE_F18
            },
            {
                130,
                SDL_Scancode.SDL_SCANCODE_F19
            },
            {
                131,
                SDL_Scancode.SDL_SCANCODE_F20
            },
            {
                132,
                SDL_Scancode.SDL_SCANCODE_F21
            },
            {
                133,
                SDL_Scancode.SDL_SCANCODE_F22
            },
            {
                134,
                SDL_Scancode.SDL_SCANCODE_F23
            },
            {
                135,
                SDL_Scancode.SDL_SCANCODE_F24
            },
            {
                32,
                SDL_Scancode.SDL_SCANCODE_SPACE
            },
            {
                38,
                SDL_Scancode.SDL_SCANCODE_UP
            },
            {
                40,
                SDL_Scancode.SDL_SCANCODE_DOWN
            },
            {
                37,
                SDL_Scancode.SDL_SCANCODE_LEFT
            },
            {
                39,
                SDL_Scancode.SDL_SCANCODE_RIGHT
            },
            {
                164,
                SDL_Scancode.SDL_SCANCODE_LALT
            },
            {
                165,
                SDL_Scancode.SDL_SCANCODE_RALT
            },
            {
                162,
                SDL_Scancode.SDL_SCANCODE_LCTRL
            },
            {
                163,
                SDL_Scancode.SDL_SCANCODE_RCTRL
            },
            {
                91,
                SDL_Scancode.SDL_SCANCODE_LGUI
            },
            {
                92,
                SDL_Scancode.SDL_SCANCODE_RGUI
            },
            {
                160,
                SDL_Scancode.SDL_SCANCODE_LSHIFT
            },
            {
                161,
                SDL_Scancode.SDL_SCANCODE_RSHIFT
            },
            {
                93,
                SDL_Scancode.SDL_SCANCODE_APPLICATION
            },
            {
                191,
                SDL_Scancode.SDL_SCANCODE_SLASH
            },
            {
                226,
                SDL_Scancode.SDL_SCANCODE_BACKSLASH
            },
            {
                219,
                SDL_Scancode.SDL_SCANCODE_LEFTBRACKET
            },
            {
                221,
                SDL_Scancode.SDL_SCANCODE_RIGHTBRACKET
            },
            {
                20,
                SDL_Scancode.SDL_SCANCODE_CAPSLOCK
            },
            {
                188,
                SDL_Scancode.SDL_SCANCODE_COMMA
            },
            {
                46,
                SDL_Scancode.SDL_SCANCODE_DELETE
            },
            {
                35,
                SDL_Scancode.SDL_SCANCODE_END
            },
            {
                8,
                SDL_Scancode.SDL_SCANCODE_BACKSPACE
            },
            {
                13,
                SDL_Scancode.SDL_SCANCODE_RETURN
            },
            {
                27,
                SDL_Scancode.SDL_SCANCODE_ESCAPE
            },
            {
                36,
                SDL_Scancode.SDL_SCANCODE_HOME
            },
            {
                45,
                SDL_Scancode.SDL_SCANCODE_INSERT
            },
            {
                189,
                SDL_Scancode.SDL_SCANCODE_MINUS
            },
            {
                144,
                SDL_Scancode.SDL_SCANCODE_NUMLOCKCLEAR
            },
            {
                33,
                SDL_Scancode.SDL_SCANCODE_PAGEUP
            },
            {
                34,
                SDL_Scancode.SDL_SCANCODE_PAGEDOWN
            },
            {
                19,
                SDL_Scancode.SDL_SCANCODE_PAUSE
            },
            {
                190,
                SDL_Scancode.SDL_SCANCODE_PERIOD
            },
            {
                187,
                SDL_Scancode.SDL_SCANCODE_EQUALS
            },
            {
                44,
                SDL_Scancode.SDL_SCANCODE_PRINTSCREEN
            },
            {
                222,
                SDL_Scancode.SDL_SCANCODE_APOSTROPHE
            },
            {
                145,
                SDL_Scancode.SDL_SCANCODE_SCROLLLOCK
            },
            {
                186,
                SDL_Scancode.SDL_SCANCODE_SEMICOLON
            },
            {
                95,
                SDL_Scancode.SDL_SCANCODE_SLEEP
            },
            {
                9,
                SDL_Scancode.SDL_SCANCODE_TAB
            },
            {
                192,
                SDL_Scancode.SDL_SCANCODE_GRAVE
            },
            {
                175,
                SDL_Scancode.SDL_SCANCODE_VOLUMEUP
            },
            {
                174,
                SDL_Scancode.SDL_SCANCODE_VOLUMEDOWN
            },
            {
                0,
                SDL_Scancode.SDL_SCANCODE_UNKNOWN
            }
        };
        /// <summary>
        /// Returns one icon for a button: the icon of its first bound key, the DEBUG node if the
        /// button was never mapped, or, for Move, a merged animation of the four directional game
        /// buttons.
        /// </summary>
        public SpriteAnimation GetButtonLabel(Button q)
        {
            // Move is shown as the frames of GameUp, GameLeft, GameDown and GameRight, in that
            // order. Those four are ordinary buttons, so the recursive calls go only one level
            // deep.
            if (q == Button.Move)
            {
                SpriteAnimation up = this.GetButtonLabel(Button.GameUp);
                SpriteAnimation left = this.GetButtonLabel(Button.GameLeft);
                SpriteAnimation down = this.GetButtonLabel(Button.GameDown);
                SpriteAnimation right = this.GetButtonLabel(Button.GameRight);
                List<Entry> list = new List<Entry>();
                list.AddRange(up.GetFrames());
                list.AddRange(left.GetFrames());
                list.AddRange(down.GetFrames());
                list.AddRange(right.GetFrames());
                // The frame size is the largest of the four, so every frame fits. For example,
                // sizes 16, 16, 24 and 16 give 24.
                return new SpriteAnimation(Math.Max(Math.Max(up.GetFrameSize(), left.GetFrameSize()), Math.Max(down.GetFrameSize(), right.GetFrameSize())), list.ToArray());
            }
            List<Keys> keys;
            if (this.buttonKeys.TryGetValue(q, out keys))
            {
                // An empty list, for instance after BindButton cleared it, passes default(Keys),
                // which is 0. KeyScancodes maps 0 to the unknown scancode.
                return this.GetKeyIcon(keys.FirstOrDefault<Keys>());
            }
            // A button that never received a list, not even an empty one, falls back to the DEBUG
            // node.
            return GetStrings().FindNode("DEBUG");
        }
        /// <summary>
        /// Picks the icon for one key. The key is turned into an SDL scancode and then into the
        /// keycode that the active layout gives it, so the icon follows the layout, not the Keys
        /// name. A fixed set of keys have PC/ image nodes, and function keys, keypad digits and Alt
        /// get text icons. Other character keys get their own character as text.
        /// </summary>
        private SpriteAnimation GetKeyIcon(Keys q)
        {
            SDL_Scancode scancode;
            if (!KeyScancodes.TryGetValue((int)q, out scancode))
            {
                // Keys outside the table get DEBUG. GetPressedButton compares against this same
                // node to reject such keys while rebinding.
                return GetStrings().FindNode("DEBUG");
            }
            // SDL_GetKeyFromScancode uses the active keyboard layout. The physical key at the W
            // position therefore yields whatever character that layout puts there, and the switch
            // below matches on that result, not on the Keys value.
            SDL_Keycode keycode = SDL_GetKeyFromScancode(scancode);
            switch (keycode)
            {
                // Letter keys with their own artwork. Letters not listed here fall through to the
                // generic text icon at the end.
                case SDL_Keycode.SDLK_w:
                    return GetStrings().FindNode("PC/W");
                case SDL_Keycode.SDLK_a:
                    return GetStrings().FindNode("PC/A");
                case SDL_Keycode.SDLK_s:
                    return GetStrings().FindNode("PC/S");
                case SDL_Keycode.SDLK_d:
                    return GetStrings().FindNode("PC/D");
                case SDL_Keycode.SDLK_l:
                    return GetStrings().FindNode("PC/L");
                case SDL_Keycode.SDLK_k:
                    return GetStrings().FindNode("PC/K");
                case SDL_Keycode.SDLK_g:
                    return GetStrings().FindNode("PC/G");
                case SDL_Keycode.SDLK_h:
                    return GetStrings().FindNode("PC/H");
                case SDL_Keycode.SDLK_m:
                    return GetStrings().FindNode("PC/M");
                case SDL_Keycode.SDLK_q:
                    return GetStrings().FindNode("PC/Q");
                // Arrow keys map to image nodes. They are matched here because their keycodes
                // carry the scancode mask and would otherwise end as DEBUG.
                case SDL_Keycode.SDLK_UP:
                    return GetStrings().FindNode("PC/Arrow_Up");
                case SDL_Keycode.SDLK_LEFT:
                    return GetStrings().FindNode("PC/Arrow_Left");
                case SDL_Keycode.SDLK_DOWN:
                    return GetStrings().FindNode("PC/Arrow_Down");
                case SDL_Keycode.SDLK_RIGHT:
                    return GetStrings().FindNode("PC/Arrow_Right");
                // Editing and modifier keys. The left and right versions of Ctrl and Shift share
                // one icon.
                case SDL_Keycode.SDLK_BACKSPACE:
                    return GetStrings().FindNode("PC/BACKSPACE_Symbol");
                case SDL_Keycode.SDLK_RCTRL:
                case SDL_Keycode.SDLK_LCTRL:
                    return GetStrings().FindNode("PC/CTRL");
                case SDL_Keycode.SDLK_RETURN:
                    return GetStrings().FindNode("PC/ENTER_Symbol");
                case SDL_Keycode.SDLK_ESCAPE:
                    return GetStrings().FindNode("PC/ESC");
                case SDL_Keycode.SDLK_SPACE:
                    return GetStrings().FindNode("PC/SPACE_Symbol");
                case SDL_Keycode.SDLK_RSHIFT:
                case SDL_Keycode.SDLK_LSHIFT:
                    return GetStrings().FindNode("PC/SHIFT");
                case SDL_Keycode.SDLK_DELETE:
                    return GetStrings().FindNode("PC/DEL");
                case SDL_Keycode.SDLK_END:
                    return GetStrings().FindNode("PC/END");
                // Function keys have no artwork and are drawn as text in the strings font.
                case SDL_Keycode.SDLK_F1:
                    return GetStrings().GetTextIcon("F1", GetStrings().Font());
                case SDL_Keycode.SDLK_F2:
                    return GetStrings().GetTextIcon("F2", GetStrings().Font());
                case SDL_Keycode.SDLK_F3:
                    return GetStrings().GetTextIcon("F3", GetStrings().Font());
                case SDL_Keycode.SDLK_F4:
                    return GetStrings().GetTextIcon("F4", GetStrings().Font());
                case SDL_Keycode.SDLK_F5:
                    return GetStrings().GetTextIcon("F5", GetStrings().Font());
                case SDL_Keycode.SDLK_F6:
                    return GetStrings().GetTextIcon("F6", GetStrings().Font());
                case SDL_Keycode.SDLK_F7:
                    return GetStrings().GetTextIcon("F7", GetStrings().Font());
                case SDL_Keycode.SDLK_F8:
                    return GetStrings().GetTextIcon("F8", GetStrings().Font());
                case SDL_Keycode.SDLK_F9:
                    return GetStrings().GetTextIcon("F9", GetStrings().Font());
                case SDL_Keycode.SDLK_F10:
                    return GetStrings().GetTextIcon("F10", GetStrings().Font());
                case SDL_Keycode.SDLK_F11:
                    return GetStrings().GetTextIcon("F11", GetStrings().Font());
                case SDL_Keycode.SDLK_F12:
                    return GetStrings().GetTextIcon("F12", GetStrings().Font());
                case SDL_Keycode.SDLK_F13:
                    return GetStrings().GetTextIcon("F13", GetStrings().Font());
                case SDL_Keycode.SDLK_F14:
                    return GetStrings().GetTextIcon("F14", GetStrings().Font());
                case SDL_Keycode.SDLK_F15:
                    return GetStrings().GetTextIcon("F15", GetStrings().Font());
                case SDL_Keycode.SDLK_F16:
                    return GetStrings().GetTextIcon("F16", GetStrings().Font());
                case SDL_Keycode.SDLK_F17:
                    return GetStrings().GetTextIcon("F17", GetStrings().Font());
                case SDL_Keycode.SDLK_F18:
                    return GetStrings().GetTextIcon("F18", GetStrings().Font());
                case SDL_Keycode.SDLK_F19:
                    return GetStrings().GetTextIcon("F19", GetStrings().Font());
                case SDL_Keycode.SDLK_F20:
                    return GetStrings().GetTextIcon("F20", GetStrings().Font());
                case SDL_Keycode.SDLK_F21:
                    return GetStrings().GetTextIcon("F21", GetStrings().Font());
                case SDL_Keycode.SDLK_F22:
                    return GetStrings().GetTextIcon("F22", GetStrings().Font());
                case SDL_Keycode.SDLK_F23:
                    return GetStrings().GetTextIcon("F23", GetStrings().Font());
                case SDL_Keycode.SDLK_F24:
                    return GetStrings().GetTextIcon("F24", GetStrings().Font());
                // Keypad digits are labelled with an N prefix so they look different from the
                // top-row digit icons, which fall through to plain text.
                case SDL_Keycode.SDLK_KP_0:
                    return GetStrings().GetTextIcon("N0", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_1:
                    return GetStrings().GetTextIcon("N1", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_2:
                    return GetStrings().GetTextIcon("N2", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_3:
                    return GetStrings().GetTextIcon("N3", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_4:
                    return GetStrings().GetTextIcon("N4", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_5:
                    return GetStrings().GetTextIcon("N5", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_6:
                    return GetStrings().GetTextIcon("N6", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_7:
                    return GetStrings().GetTextIcon("N7", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_8:
                    return GetStrings().GetTextIcon("N8", GetStrings().Font());
                case SDL_Keycode.SDLK_KP_9:
                    return GetStrings().GetTextIcon("N9", GetStrings().Font());
                // Both Alt keys share the text label "alt".
                case SDL_Keycode.SDLK_RALT:
                case SDL_Keycode.SDLK_LALT:
                    return GetStrings().GetTextIcon("alt", GetStrings().Font());
            }
            // SDL builds keycodes for keys that produce no character by setting
            // SDLK_SCANCODE_MASK, a positive bit. Such keys, when not matched above, cannot be
            // drawn as a character and get DEBUG instead.
            if (((int)keycode & SDLK_SCANCODE_MASK) > 0)
            {
                return GetStrings().FindNode("DEBUG");
            }
            // Character keys end here. For example, a scancode that the active layout maps to 'z'
            // produces a text icon reading "z".
            return GetStrings().GetTextIcon(((char)keycode).ToString(), GetStrings().Font());
        }
        /// <summary>
        /// Starts or applies a rebinding. When r is true, the button's keys are cleared at once,
        /// the button is recorded, s is invoked, the index is rebuilt and the result is saved. When
        /// r is false nothing changes yet: the button and s wait until GetPressedButton sees the
        /// next key.
        /// </summary>
        public void BindButton(Button q, bool r, Action s)
        {
            // Makes sure the list exists, so the Clear below and the Contains and Add calls in
            // GetPressedButton always find an entry for the button.
            if (!this.buttonKeys.ContainsKey(q))
            {
                this.buttonKeys[q] = new List<Keys>();
            }
            if (r)
            {
                this.buttonKeys[q].Clear();
                // Recording the cleared button makes Save write it with no keys, and Load then
                // restores it as empty rather than leaving the default.
                this.changedButtons.Add(q);
                s?.Invoke();
                // Without the rebuild, the cleared keys would still fire the button through
                // keyButtons.
                this.RebuildKeyIndex();
                this.Save();
                return;
            }
            // Another BindButton call before a key arrives overwrites both fields, so the earlier
            // callback never runs.
            this.pendingButton = q;
            this.pendingCallback = s;
        }
        /// <summary>
        /// Builds a remapper named after the slot and fills in its defaults without writing the
        /// file. Saved overrides are applied only when the caller also calls Load on the result.
        /// </summary>
        public static KeyRemapper Create(KeyRemapper.Action2 q, KeyboardSlot r, string s = null)
        {
            KeyRemapper result = new KeyRemapper("KB" + r.ToString(), q, r);
            // Passing false stops ResetDefaults from saving. Saving would overwrite the slot's
            // file with an empty change set and so remove any stored overrides.
            result.ResetDefaults(false);
            return result;
        }
        /// <summary>
        /// Replaces all bindings with the slot's defaults. Tracking is off during setup and
        /// restarted at the end, so the new change set is empty. When q is true, the Save that
        /// follows therefore writes an empty file and removes every stored override for this slot.
        /// </summary>
        public void ResetDefaults(bool q)
        {
            // Both maps are cleared so buttons missing from this slot's defaults end up unbound
            // rather than keeping older keys.
            this.buttonKeys.Clear();
            this.keyButtons.Clear();
            // Setting the set to null keeps the SetButtonKeys calls below from being recorded.
            this.changedButtons = null;
            if (this.Slot == KeyboardSlot.Primary)
            {
                // Primary uses the whole keyboard, so most buttons get a left-side key and its
                // arrow or right-side twin; GameLeft answers to A and Left, for example. Many keys
                // serve several buttons, such as Space for MenuAccept, MainAction, Join and more,
                // and GetPressedButton reports them together. The Emoji1 | EmojiModifier style
                // entries let F1 to F8 fire a pair of buttons with one key.
                this.SetButtonKeys(Button.MenuLeft, new Keys[]
                {
                    Keys.A,
                    Keys.Left
                }).SetButtonKeys(Button.MenuRight, new Keys[]
                {
                    Keys.D,
                    Keys.Right
                }).SetButtonKeys(Button.MenuDown, new Keys[]
                {
                    Keys.S,
                    Keys.Down
                }).SetButtonKeys(Button.MenuUp, new Keys[]
                {
                    Keys.W,
                    Keys.Up
                }).SetButtonKeys(Button.MenuAccept, new Keys[]
                {
                    Keys.Space,
                    Keys.Enter
                }).SetButtonKeys(Button.MenuBack, new Keys[]
                {
                    Keys.Escape,
                    Keys.Back
                }).SetButtonKeys(Button.TextInputBack, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.MainAction, new Keys[]
                {
                    Keys.Space,
                    Keys.RightControl
                }).SetButtonKeys(Button.SecondaryAction, new Keys[]
                {
                    Keys.G
                }).SetButtonKeys(Button.ChangeCharacter1, new Keys[]
                {
                    Keys.G
                }).SetButtonKeys(Button.ChangeCharacter2, new Keys[]
                {
                    Keys.H
                }).SetButtonKeys(Button.Dash, new Keys[]
                {
                    Keys.LeftShift,
                    Keys.RightShift
                }).SetButtonKeys(Button.Menu, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.Help, new Keys[]
                {
                    Keys.H
                }).SetButtonKeys(Button.Join, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.GameLeft, new Keys[]
                {
                    Keys.A,
                    Keys.Left
                }).SetButtonKeys(Button.GameRight, new Keys[]
                {
                    Keys.D,
                    Keys.Right
                }).SetButtonKeys(Button.GameUp, new Keys[]
                {
                    Keys.W,
                    Keys.Up
                }).SetButtonKeys(Button.GameDown, new Keys[]
                {
                    Keys.S,
                    Keys.Down
                }).SetButtonKeys(Button.PingLeft, new Keys[]
                {
                    Keys.Left
                }).SetButtonKeys(Button.PingRight, new Keys[]
                {
                    Keys.Right
                }).SetButtonKeys(Button.PingUp, new Keys[]
                {
                    Keys.Up
                }).SetButtonKeys(Button.PingDown, new Keys[]
                {
                    Keys.S,
                    Keys.Down
                }).SetButtonKeys(Button.ReplayFaster, new Keys[]
                {
                    Keys.D,
                    Keys.Right
                }).SetButtonKeys(Button.ReplaySlower, new Keys[]
                {
                    Keys.A,
                    Keys.Left
                }).SetButtonKeys(Button.ReplayHalt, new Keys[]
                {
                    Keys.LeftControl,
                    Keys.RightControl
                }).SetButtonKeys(Button.ReplayResume, new Keys[]
                {
                    Keys.Space,
                    Keys.RightShift
                }).SetButtonKeys(Button.Cheat, new Keys[]
                {
                    Keys.D1,
                    Keys.X
                }).SetButtonKeys(Button.ChatOpen, new Keys[]
                {
                    Keys.C
                }).SetButtonKeys(Button.ChatSend, new Keys[]
                {
                    Keys.Enter
                }).SetButtonKeys(Button.ChatClose, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.PingStart, new Keys[]
                {
                    Keys.Q,
                    Keys.M
                }).SetButtonKeys(Button.PingAccept, new Keys[]
                {
                    Keys.Space,
                    Keys.Enter
                }).SetButtonKeys(Button.PingCancel, new Keys[]
                {
                    Keys.LeftShift,
                    Keys.RightShift
                }).SetButtonKeys(Button.EmojiTrigger, new Keys[]
                {
                    Keys.LeftControl,
                    Keys.RightControl,
                    Keys.E
                }).SetButtonKeys(Button.EmojiModifier, new Keys[]
                {
                    Keys.Space,
                    Keys.End
                }).SetButtonKeys(Button.Emoji1, new Keys[]
                {
                    Keys.D1,
                    Keys.NumPad1,
                }).SetButtonKeys(Button.Emoji2, new Keys[]
                {
                    Keys.D2,
                    Keys.NumPad2
                }).SetButtonKeys(Button.Emoji3, new Keys[]
                {
                    Keys.D3,
                    Keys.NumPad3
                }).SetButtonKeys(Button.Emoji4, new Keys[]
                {
                    Keys.D4,
                    Keys.NumPad4
                }).SetButtonKeys(Button.Emoji5, new Keys[]
                {
                    Keys.D5,
                    Keys.NumPad5
                }).SetButtonKeys(Button.Emoji6, new Keys[]
                {
                    Keys.D6,
                    Keys.NumPad6
                }).SetButtonKeys(Button.Emoji7, new Keys[]
                {
                    Keys.D7,
                    Keys.NumPad7
                }).SetButtonKeys(Button.Emoji8, new Keys[]
                {
                    Keys.D8,
                    Keys.NumPad8
                }).SetButtonKeys(Button.Emoji1 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F1
                }).SetButtonKeys(Button.Emoji2 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F2
                }).SetButtonKeys(Button.Emoji3 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F3
                }).SetButtonKeys(Button.Emoji4 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F4
                }).SetButtonKeys(Button.Emoji5 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F5
                }).SetButtonKeys(Button.Emoji6 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F6
                }).SetButtonKeys(Button.Emoji7 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F7
                }).SetButtonKeys(Button.Emoji8 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F8
                }).SetButtonKeys(Button.Zoom, new Keys[]
                {
                    Keys.Z
                }).BeginChangeTracking();
            }
            else if (this.Slot == KeyboardSlot.Secondary)
            {
                // Secondary gets left-side keys only; GameLeft is A alone and Dash is LeftShift,
                // for example. It defines no directional pings and no Zoom, so after the Clear
                // above those buttons stay unbound for this slot.
                this.SetButtonKeys(Button.MenuLeft, new Keys[]
                {
                    Keys.A
                }).SetButtonKeys(Button.MenuRight, new Keys[]
                {
                    Keys.D
                }).SetButtonKeys(Button.MenuDown, new Keys[]
                {
                    Keys.S
                }).SetButtonKeys(Button.MenuUp, new Keys[]
                {
                    Keys.W
                }).SetButtonKeys(Button.MenuAccept, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.MenuBack, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.TextInputBack, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.MainAction, new Keys[]
                {
                    Keys.Space,
                    Keys.LeftControl
                }).SetButtonKeys(Button.SecondaryAction, new Keys[]
                {
                    Keys.G
                }).SetButtonKeys(Button.ChangeCharacter1, new Keys[]
                {
                    Keys.G
                }).SetButtonKeys(Button.ChangeCharacter2, new Keys[]
                {
                    Keys.H
                }).SetButtonKeys(Button.Dash, new Keys[]
                {
                    Keys.LeftShift
                }).SetButtonKeys(Button.Menu, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.Help, new Keys[]
                {
                    Keys.H
                }).SetButtonKeys(Button.Join, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.GameLeft, new Keys[]
                {
                    Keys.A
                }).SetButtonKeys(Button.GameRight, new Keys[]
                {
                    Keys.D
                }).SetButtonKeys(Button.GameUp, new Keys[]
                {
                    Keys.W
                }).SetButtonKeys(Button.GameDown, new Keys[]
                {
                    Keys.S
                }).SetButtonKeys(Button.ReplayFaster, new Keys[]
                {
                    Keys.D
                }).SetButtonKeys(Button.ReplaySlower, new Keys[]
                {
                    Keys.A
                }).SetButtonKeys(Button.ReplayHalt, new Keys[]
                {
                    Keys.LeftControl
                }).SetButtonKeys(Button.ReplayResume, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.Cheat, new Keys[]
                {
                    Keys.RightAlt
                }).SetButtonKeys(Button.ChatOpen, new Keys[]
                {
                    Keys.C
                }).SetButtonKeys(Button.ChatSend, new Keys[]
                {
                    Keys.Enter
                }).SetButtonKeys(Button.ChatClose, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.PingStart, new Keys[]
                {
                    Keys.Q
                }).SetButtonKeys(Button.PingAccept, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.PingCancel, new Keys[]
                {
                    Keys.LeftShift
                }).SetButtonKeys(Button.EmojiTrigger, new Keys[]
                {
                    Keys.LeftControl,
                    Keys.E
                }).SetButtonKeys(Button.EmojiModifier, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.Emoji1, new Keys[]
                {
                    Keys.D1
                }).SetButtonKeys(Button.Emoji2, new Keys[]
                {
                    Keys.D2
                }).SetButtonKeys(Button.Emoji3, new Keys[]
                {
                    Keys.D3
                }).SetButtonKeys(Button.Emoji4, new Keys[]
                {
                    Keys.D4
                }).SetButtonKeys(Button.Emoji5, new Keys[]
                {
                    Keys.D5
                }).SetButtonKeys(Button.Emoji6, new Keys[]
                {
                    Keys.D6
                }).SetButtonKeys(Button.Emoji7, new Keys[]
                {
                    Keys.D7
                }).SetButtonKeys(Button.Emoji8, new Keys[]
                {
                    Keys.D8
                }).SetButtonKeys(Button.Emoji1 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F1
                }).SetButtonKeys(Button.Emoji2 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F2
                }).SetButtonKeys(Button.Emoji3 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F3
                }).SetButtonKeys(Button.Emoji4 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F4
                }).SetButtonKeys(Button.Emoji5 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F5
                }).SetButtonKeys(Button.Emoji6 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F6
                }).SetButtonKeys(Button.Emoji7 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F7
                }).SetButtonKeys(Button.Emoji8 | Button.EmojiModifier, new Keys[]
                {
                    Keys.F8
                }).BeginChangeTracking();
            }
            else
            {
                // Alternate, and any other slot value, gets the right side: arrows, Enter, Back,
                // RightShift, K, L and the keypad. It has no chat, directional ping, Zoom or F-key
                // emoji bindings, so those buttons are unbound for this slot.
                this.SetButtonKeys(Button.MenuLeft, new Keys[]
                {
                    Keys.Left
                }).SetButtonKeys(Button.MenuRight, new Keys[]
                {
                    Keys.Right
                }).SetButtonKeys(Button.MenuDown, new Keys[]
                {
                    Keys.Down
                }).SetButtonKeys(Button.MenuUp, new Keys[]
                {
                    Keys.Up
                }).SetButtonKeys(Button.MenuAccept, new Keys[]
                {
                    Keys.Enter
                }).SetButtonKeys(Button.MenuBack, new Keys[]
                {
                    Keys.Back
                }).SetButtonKeys(Button.TextInputBack, new Keys[]
                {
                    Keys.Escape
                }).SetButtonKeys(Button.MainAction, new Keys[]
                {
                    Keys.RightControl,
                    Keys.Enter
                }).SetButtonKeys(Button.Dash, new Keys[]
                {
                    Keys.RightShift,
                    Keys.NumPad1
                }).SetButtonKeys(Button.Menu, new Keys[]
                {
                    Keys.Back
                }).SetButtonKeys(Button.SecondaryAction, new Keys[]
                {
                    Keys.K
                }).SetButtonKeys(Button.Help, new Keys[]
                {
                    Keys.L
                }).SetButtonKeys(Button.ChangeCharacter1, new Keys[]
                {
                    Keys.K
                }).SetButtonKeys(Button.ChangeCharacter2, new Keys[]
                {
                    Keys.L
                }).SetButtonKeys(Button.Join, new Keys[]
                {
                    Keys.Enter
                }).SetButtonKeys(Button.GameLeft, new Keys[]
                {
                    Keys.Left
                }).SetButtonKeys(Button.GameRight, new Keys[]
                {
                    Keys.Right
                }).SetButtonKeys(Button.GameUp, new Keys[]
                {
                    Keys.Up
                }).SetButtonKeys(Button.GameDown, new Keys[]
                {
                    Keys.Down
                }).SetButtonKeys(Button.ReplayFaster, new Keys[]
                {
                    Keys.D
                }).SetButtonKeys(Button.ReplaySlower, new Keys[]
                {
                    Keys.A
                }).SetButtonKeys(Button.ReplayHalt, new Keys[]
                {
                    Keys.LeftControl
                }).SetButtonKeys(Button.ReplayResume, new Keys[]
                {
                    Keys.Space
                }).SetButtonKeys(Button.Cheat, new Keys[]
                {
                    Keys.D5
                }).SetButtonKeys(Button.PingStart, new Keys[]
                {
                    Keys.M
                }).SetButtonKeys(Button.PingAccept, new Keys[]
                {
                    Keys.Enter
                }).SetButtonKeys(Button.PingCancel, new Keys[]
                {
                    Keys.RightShift
                }).SetButtonKeys(Button.EmojiTrigger, new Keys[]
                {
                    Keys.Delete,
                    Keys.NumPad0
                }).SetButtonKeys(Button.EmojiModifier, new Keys[]
                {
                    Keys.End
                }).SetButtonKeys(Button.Emoji1, new Keys[]
                {
                    Keys.NumPad1
                }).SetButtonKeys(Button.Emoji2, new Keys[]
                {
                    Keys.NumPad2
                }).SetButtonKeys(Button.Emoji3, new Keys[]
                {
                    Keys.NumPad3
                }).SetButtonKeys(Button.Emoji4, new Keys[]
                {
                    Keys.NumPad4
                }).SetButtonKeys(Button.Emoji5, new Keys[]
                {
                    Keys.NumPad5
                }).SetButtonKeys(Button.Emoji6, new Keys[]
                {
                    Keys.NumPad6
                }).SetButtonKeys(Button.Emoji7, new Keys[]
                {
                    Keys.NumPad7
                }).SetButtonKeys(Button.Emoji8, new Keys[]
                {
                    Keys.NumPad8
                }).BeginChangeTracking();
            }
            // Builds the index from the new defaults. Without this, GetPressedButton would still
            // read the index emptied above and report nothing.
            this.RebuildKeyIndex();
            if (q)
            {
                this.Save();
            }
        }
        /// <summary>
        /// Returns icons for every key bound to a button, in binding order. An unmapped button
        /// gives an empty list, and keys outside KeyScancodes show up as DEBUG entries.
        /// </summary>
        public List<SpriteAnimation> GetKeyLabels(Button q)
        {
            List<SpriteAnimation> list = new List<SpriteAnimation>();
            List<Keys> list2 = null;
            if (this.buttonKeys.TryGetValue(q, out list2))
            {
                foreach (Keys key in list2)
                {
                    list.Add(this.GetKeyIcon(key));
                }
            }
            return list;
        }
        /// <summary>
        /// Writes one line per changed button to the slot's file: the button name, then its keys,
        /// each token followed by a space. Buttons left at their defaults since tracking began are
        /// not written; ResetDefaults supplies them again next time. Any exception, including one
        /// from a null changedButtons, is logged and not rethrown.
        /// </summary>
        public void Save()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (Button button in this.changedButtons)
                {
                    // Spaces are removed because Load splits on whitespace. If a combined value
                    // prints as "Emoji1, EmojiModifier", it becomes the single token
                    // "Emoji1,EmojiModifier", which Enum.TryParse reads back as the same combined
                    // value.
                    sb.Append(button.ToString().Replace(" ", string.Empty));
                    sb.Append(" ");
                    // A button cleared by BindButton writes only its name and a space, e.g.
                    // "MenuBack ", which Load restores as an empty list.
                    foreach (Keys keys in this.buttonKeys[button])
                    {
                        sb.Append(keys.ToString().Replace(" ", string.Empty));
                        sb.Append(" ");
                    }
                    sb.AppendLine();
                }
                string fileName = this.GetFileName(this.Slot);
                // The text replaces the whole file, so it must hold every change since tracking
                // began. This is why Load also records the buttons it reads.
                GameApp.FileStorage.WriteText(fileName, sb.ToString());
            }
            catch (Exception arg)
            {
                Log.Write(arg.ToString(), Log.LogLevel.Error);
            }
        }
        /// <summary>
        /// Applies saved overrides from the slot's file on top of the current bindings and returns
        /// this for chaining. With no storage or no file, the bindings are left as they are. It
        /// needs changedButtons to exist, as it does after ResetDefaults.
        /// </summary>
        public KeyRemapper Load()
        {
            string fileName = this.GetFileName(this.Slot);
            // .Result blocks until the storage's existence check finishes; the read below blocks
            // the same way.
            if (GameApp.FileStorage == null || !GameApp.FileStorage.Exists(fileName).Result)
            {
                return this;
            }
            try
            {
                // Splitting on the newline character alone can leave a carriage return at the end
                // of each line. The whitespace split below turns it into an empty token, which the
                // key parsing skips.
                string[] lines = GameApp.FileStorage.ReadText(fileName).Result.Split(new char[]
                {
                    '\n'
                });
                foreach (string line in lines)
                {
                    // Lines starting with # are treated as comments and ignored.
                    if (!line.StartsWith("#"))
                    {
                        // Split(null) splits on any whitespace. For example, "MainAction Space
                        // RightControl " gives MainAction, Space, RightControl and an empty token,
                        // and the empty token then fails Keys parsing and is dropped.
                        string[] parts = line.Split(null);
                        // At least one token must follow the name. The trailing space that Save
                        // writes ensures this even for a keyless button: "MenuBack " gives
                        // MenuBack plus an empty token, and so an empty list. A blank line gives a
                        // single empty token and is skipped.
                        if (parts.Length > 1)
                        {
                            Button button = Button.None;
                            // The returned bool is ignored. On failure TryParse stores
                            // default(Button), and the None check below decides whether the line
                            // is used. Numeric strings also parse.
                            Enum.TryParse<Button>(parts[0], out button);
                            List<Keys> list = new List<Keys>();
                            for (int j = 1; j < parts.Length; j++)
                            {
                                Keys key;
                                // Unknown key names are dropped one at a time, so a line "MenuLeft
                                // A Bogus" binds only A.
                                if (Enum.TryParse<Keys>(parts[j], out key))
                                {
                                    list.Add(key);
                                }
                            }
                            if (button != Button.None)
                            {
                                // Replaces the current list entirely instead of merging with it,
                                // and records the button so the next Save, which rewrites the
                                // whole file, keeps this override.
                                this.buttonKeys[button] = list.ToList<Keys>();
                                this.changedButtons.Add(button);
                            }
                        }
                    }
                }
                // Rebuilt once after all lines are read, so GetPressedButton sees the loaded keys.
                this.RebuildKeyIndex();
            }
            catch (Exception arg)
            {
                // Read and parse failures are logged, and the remapper is still returned to the
                // caller.
                Log.Write(arg.ToString(), Log.LogLevel.Error);
            }
            return this;
        }
        /// <summary>
        /// Reaches the icon and string library through the current context's screen manager, cast
        /// to AssetLibrary. Every icon lookup in this class goes through here.
        /// </summary>
        public static AssetLibrary GetStrings()
        {
            return (AssetLibrary)GameContext.GetCurrent().GetScreenManager();
        }
        /// <summary>
        /// Works in two modes. While a rebinding is pending, it returns None and waits for a frame
        /// with exactly one newly pressed key, then binds that key. Otherwise it ORs together every
        /// button bound to every key currently held down.
        /// </summary>
        public Button GetPressedButton(InputState q)
        {
            Button button = Button.None;
            if (this.pendingButton != Button.None)
            {
                HashSet<Keys> hashSet = q.JustPressedKeys();
                // Frames with no new press, or with several at once, are ignored and the rebinding
                // stays pending, so pressing two keys together binds neither.
                if (hashSet.Count == 1)
                {
                    // With exactly one element in the set, Last simply returns that key.
                    Keys keys = hashSet.Last<Keys>();
                    // A key for which GetKeyIcon gives the DEBUG node is rejected so that every
                    // bound key has a visible label. The rebinding stays pending until an
                    // acceptable key is pressed.
                    if (keys != Keys.None && this.GetKeyIcon(keys) != KeyRemapper.GetStrings().FindNode("DEBUG"))
                    {
                        // The new key is added after the existing ones, not substituted for them.
                        // The list is cleared only by calling BindButton with r true.
                        if (!this.buttonKeys[this.pendingButton].Contains(keys))
                        {
                            this.changedButtons.Add(this.pendingButton);
                            this.buttonKeys[this.pendingButton].Add(keys);
                            Action action = this.pendingCallback;
                            action?.Invoke();
                            this.pendingButton = Button.None;
                            this.pendingCallback = null;
                            // The index is rebuilt before saving so the new key takes effect on
                            // the next call.
                            this.RebuildKeyIndex();
                            this.Save();
                        }
                        else
                        {
                            // A key that is already bound ends the rebinding and runs the
                            // callback. Nothing changed, so there is no rebuild or save.
                            Action action2 = this.pendingCallback;
                            action2?.Invoke();
                            this.pendingButton = Button.None;
                            this.pendingCallback = null;
                        }
                    }
                }
            }
            else
            {
                // Each held key adds the bits of all its buttons. With Primary defaults, holding
                // Space gives MenuAccept | MainAction | Join | ReplayResume | PingAccept |
                // EmojiModifier. Holding A as well adds MenuLeft, GameLeft and ReplaySlower.
                foreach (KeyValuePair<Keys, List<Button>> keyValuePair in this.keyButtons)
                {
                    if (q.IsKeyDown(keyValuePair.Key))
                    {
                        button = keyValuePair.Value.Aggregate(button, (Button combined, Button next) => combined | next);
                    }
                }
            }
            // Returns None when no bound key is held, and always while a rebinding is pending.
            return button;
        }

    }
}
