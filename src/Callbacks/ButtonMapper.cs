/*
 * Maps raw gamepad input to game actions for one kind of controller, chosen by the Delta passed at
 * creation. Bindings pair an XNA Buttons mask with a Button action. SetBinding keeps them in a
 * list that Poll walks, and in a per-action index that the glyph lookups read. Create maps a
 * default or per-hand layout, clears the set of changed actions, then has Load replay a text
 * profile over it, so only actions in that changed set are ever stored. Each frame, Poll either
 * finishes a pending Rebind capture or reports the held actions and two movement vectors read
 * through ReadStick. Rebinds and dead zone changes are written back by Save.
 */
using Protocols;
using Contracts;
using Effects;
using Scripting;
using Statistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Button = Callbacks.ControllerState.Button;
using Delta = Profiles.GamePadController.Delta;

namespace Callbacks
{
    /// <summary>
    /// Holds one controller's bindings, movement sources, dead zone and pending-capture state.
    /// Every public method reads or updates this shared state, and Save and Load keep it in the
    /// profile named by _fileName.
    /// </summary>
    class ButtonMapper
    {
        /// <summary>
        /// Controller kind, fixed at construction. MapDefaultLayout and MapSingleJoyConLayout
        /// choose their tables from it, while the glyph methods take their own Delta argument
        /// instead.
        /// </summary>
        Delta Type;

        /// <summary>
        /// Per-axis dead zone. ReadStick ignores it when it is 0 or less. Load sets this field
        /// directly, so reading a profile does not trigger Save.
        /// </summary>
        float _deadZone;

        /// <summary>
        /// Sources a movement vector may read from. The flags combine, and ReadStick gives Dpad
        /// priority over the sticks. Both is Left|Right, so HasFlag(Both) is true only when both
        /// stick bits are set.
        /// </summary>
        [Flags]
        enum StickMode
        {
            None=0,
            Left = 1,
            Right = 2,
            Both = Left | Right,
            Dpad=4,
        }

        /// <summary>
        /// Button mask from the previous Poll, used to find the buttons that went down this frame.
        /// </summary>
        Microsoft.Xna.Framework.Input.Buttons _previousButtons;

        /// <summary>
        /// Action awaiting a captured input after a non-blocking Rebind; None means no capture is
        /// pending.
        /// </summary>
        Button _waitingForButton = Button.None;
        /// <summary>
        /// Runs once when the capture completes, then is cleared.
        /// </summary>
        Action _buttonInputCallback;

        /// <summary>
        /// Number of upcoming Poll calls that report no input. Rebind sets it to 5 and a finished
        /// capture sets it to 10. This stops the press that started or ended a rebind from being
        /// captured or reaching play.
        /// </summary>
        int _snapLoop = 0;

        /// <summary>
        /// Profile name without extension; Save and Load add ".txt". Only Create and CreateForHand
        /// set it, after the layout has been mapped.
        /// </summary>
        string _fileName;

        /// <summary>
        /// Every binding as (XNA mask, action), in insertion order. Poll reports an action when all
        /// bits of its mask are held, and Save writes entries from this list. An action may appear
        /// many times, and SetBinding does not check for repeats, so the same pair can be stored
        /// twice.
        /// </summary>
        List<Pair<Buttons, Button>> _buttonDic = new List<Pair<Buttons, Button>>();
        /// <summary>
        /// Per-action index of the same masks, in the order they were bound; the glyph methods read
        /// it. SetBinding keeps it in step with _buttonDic, but Rebind empties an action's list
        /// rather than removing its key.
        /// </summary>
        Dictionary<Button, List<Buttons>> _movementDic = new Dictionary<Button, List<Buttons>>();
        /// <summary>
        /// Sources for the DPadV vector that Poll returns.
        /// </summary>
        StickMode PingMovementSideF = StickMode.Both;
        /// <summary>
        /// Sources for the LStickV vector that Poll returns.
        /// </summary>
        StickMode MovementSideF = StickMode.Both;
        /// <summary>
        /// Actions whose bindings differ from the mapped layout and must be written by Save.
        /// SetBinding adds every action it touches, so Create and both Reset methods clear this
        /// right after mapping a layout.
        /// </summary>
        HashSet<long> _buttonSet = new HashSet<long>(DelegateEqualityComparer<long>.Default());

        /// <summary>
        /// Extra mask bits. 1 &lt;&lt; 16 is 65536, and _switchR is twice that, 131072. MapBit and
        /// Poll treat them like any other single bit, and Save and Load write them by the names
        /// SwitchSL and SwitchSR.
        /// </summary>
        static Buttons _switchL = (Buttons)(1 << 16);
        static Buttons _switchR = (Buttons)((int)_switchL * 2);

        /// <summary>
        /// Only records the kind. Create and CreateForHand do the layout mapping, naming and
        /// loading that make the mapper usable.
        /// </summary>
        public ButtonMapper(Delta type)
        {
            Type = type;
        }

        /// <summary>
        /// Setting the dead zone writes the whole profile at once.
        /// </summary>
        public float DeadZone { get => _deadZone; set { _deadZone = value; Save(); } }

        /// <summary>
        /// Appends a binding, or, given a zero mask, removes every binding of the action; either
        /// way the action is marked changed so Save writes it. The zero form is what Load replays
        /// from a "None:" line, letting a saved profile drop layout bindings before adding its own.
        /// Example: SetBinding(0, Dash) then SetBinding(X, Dash) leaves X as Dash's only binding.
        /// </summary>
        public void SetBinding(Buttons xnaButton, Button button)
        {
            _buttonSet.Add((long)button);
            if (xnaButton == 0)
            {
                // The key is removed from the index as well, so glyph lookups for an ordinary
                // action log it as missing until it is bound again.
                _buttonDic.RemoveAll(pair => pair.Second == button);
                _movementDic.Remove(button);
                return;
            }
            _buttonDic.Add(PairFactory.Create(xnaButton, button));
            List<Buttons> l_list;
            // The index list is created on an action's first binding and later masks are appended
            // after it, so the first-bound mask is the one GetGlyph shows.
            if (!_movementDic.TryGetValue(button, out l_list))
            {
                l_list = new List<Buttons>();
                _movementDic.Add(button, l_list);
            }
            l_list.Add(xnaButton);
        }

        /// <summary>
        /// Sets the bits of to in result when every bit of from is held in state. With single-bit
        /// masks this copies one button to another position.
        /// </summary>
        static void MapBit(Buttons from, Buttons to, Buttons state, ref Buttons result)
        {
            if (((int)from & (int)state) == (int)from)
            {
                result |= to;
            }
        }

        /// <summary>
        /// Rewrites a raw button mask by a fixed table per kind, and for Unplugged also swaps the
        /// stick pair. The default Delta, and any kind other than Unplugged or Reconnecting, leave
        /// the inputs untouched. Otherwise only the buttons listed survive, since result starts at
        /// zero.
        /// </summary>
        static void RemapJoyCon(ref Buttons xnaButtons, ref GamePadThumbSticks thumbSticks, Delta delta)
        {
            Buttons result = 0;
            if (delta == default(Delta))
            {
                return;
            }
            if (delta == Delta.Unplugged)
            {
                // Face buttons rotate (A to X, B to A, X to Y, Y to B). Left stick click and left
                // stick directions move to their right-side equivalents, and LeftTrigger and
                // LeftShoulder go to _switchL and _switchR.
                MapBit(Buttons.A, Buttons.X, xnaButtons, ref result);
                MapBit(Buttons.B, Buttons.A, xnaButtons, ref result);
                MapBit(Buttons.X, Buttons.Y, xnaButtons, ref result);
                MapBit(Buttons.Y, Buttons.B, xnaButtons, ref result);
                MapBit(Buttons.RightShoulder, Buttons.RightShoulder, xnaButtons, ref result);
                MapBit(Buttons.RightTrigger, Buttons.RightTrigger, xnaButtons, ref result);
                MapBit(Buttons.LeftStick, Buttons.RightStick, xnaButtons, ref result);
                MapBit(Buttons.Start, Buttons.Start, xnaButtons, ref result);
                MapBit(Buttons.LeftTrigger, _switchL, xnaButtons, ref result);
                MapBit(Buttons.LeftShoulder, _switchR, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickDown, Buttons.RightThumbstickDown, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickUp, Buttons.RightThumbstickUp, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickLeft, Buttons.RightThumbstickLeft, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickRight, Buttons.RightThumbstickRight, xnaButtons, ref result);
                xnaButtons = result;
                // Swaps the sticks so values from the left stick appear as the right stick,
                // matching the moved direction bits.
                thumbSticks = new GamePadThumbSticks(thumbSticks.Right, thumbSticks.Left);
                return;
            }
            if (delta == Delta.Reconnecting)
            {
                // Face buttons land on the d-pad (A right, B down, X up, Y left), right shoulder
                // and trigger move to the left ones, and Start becomes Back. LeftTrigger and
                // LeftShoulder go to _switchR and _switchL. Unlike the Unplugged case, the sticks
                // are not swapped.
                MapBit(Buttons.A, Buttons.DPadRight, xnaButtons, ref result);
                MapBit(Buttons.B, Buttons.DPadDown, xnaButtons, ref result);
                MapBit(Buttons.X, Buttons.DPadUp, xnaButtons, ref result);
                MapBit(Buttons.Y, Buttons.DPadLeft, xnaButtons, ref result);
                MapBit(Buttons.RightShoulder, Buttons.LeftShoulder, xnaButtons, ref result);
                MapBit(Buttons.RightTrigger, Buttons.LeftTrigger, xnaButtons, ref result);
                MapBit(Buttons.LeftStick, Buttons.LeftStick, xnaButtons, ref result);
                MapBit(Buttons.Start, Buttons.Back, xnaButtons, ref result);
                MapBit(Buttons.LeftTrigger, _switchR, xnaButtons, ref result);
                MapBit(Buttons.LeftShoulder, _switchL, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickDown, Buttons.LeftThumbstickDown, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickUp, Buttons.LeftThumbstickUp, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickLeft, xnaButtons, ref result);
                MapBit(Buttons.LeftThumbstickRight, Buttons.LeftThumbstickRight, xnaButtons, ref result);
                xnaButtons = result;
            }
        }

        /// <summary>
        /// Builds one movement vector from the sources in mode. When Dpad is set and any d-pad bit
        /// is held, it returns axis values of -1, 0 or 1 with no dead zone applied. A diagonal
        /// gives (1, 1), not a unit vector. If Up and Down are both held, Up wins because it is
        /// tested later; Right likewise beats Left.
        /// </summary>
        Vector2 ReadStick(GamePadThumbSticks thumbSticks, StickMode mode, Buttons joyPos)
        {
            if (mode.HasFlag(StickMode.Dpad))
            {
                bool pressed = false;
                Vector2 dpad = Vector2.Zero;
                if (((int)joyPos & (int)Buttons.DPadDown) > 0)
                {
                    dpad.Y = -1f;
                    pressed = true;
                }
                if (((int)joyPos & (int)Buttons.DPadUp) > 0)
                {
                    dpad.Y = 1f;
                    pressed = true;
                }
                if (((int)joyPos & (int)Buttons.DPadLeft) > 0)
                {
                    dpad.X = -1f;
                    pressed = true;
                }
                if (((int)joyPos & (int)Buttons.DPadRight) > 0)
                {
                    dpad.X = 1f;
                    pressed = true;
                }
                if (pressed)
                {
                    return dpad;
                }
                // No d-pad input, so fall back to any stick bits. With Dpad alone this leaves
                // None, and the result is zero.
                mode &= ~StickMode.Dpad;
            }
            Vector2 stick = default(Vector2);
            switch (mode)
            {
                case StickMode.Left:
                    stick = thumbSticks.Left;
                    break;
                case StickMode.Right:
                    stick = thumbSticks.Right;
                    break;
                case StickMode.Both:
                    // Both picks whichever stick is pushed further by comparing squared lengths;
                    // on a tie the right stick is used.
                    stick = thumbSticks.Left.LengthSquared() > thumbSticks.Right.LengthSquared() ? thumbSticks.Left : thumbSticks.Right;
                    break;
            }
            // Each axis below the dead zone is zeroed, then the rest is rescaled so the range
            // starts at zero and still reaches 1. With a dead zone of 0.2, X = 0.6 becomes (0.6 -
            // 0.2) / 0.8 = 0.5, X = 0.1 becomes 0, and X = 1 stays 1.
            if (_deadZone > 0f)
            {
                if (Math.Abs(stick.X) < _deadZone)
                {
                    stick.X = 0f;
                }
                if (Math.Abs(stick.Y) < _deadZone)
                {
                    stick.Y = 0f;
                }
                if (stick.X > 0f)
                {
                    stick.X = (stick.X - _deadZone) / (1f - _deadZone);
                }
                else if (stick.X < 0f)
                {
                    stick.X = (stick.X + _deadZone) / (1f - _deadZone);
                }
                if (stick.Y > 0f)
                {
                    stick.Y = (stick.Y - _deadZone) / (1f - _deadZone);
                }
                else if (stick.Y < 0f)
                {
                    stick.Y = (stick.Y + _deadZone) / (1f - _deadZone);
                }
            }
            return stick;
        }

        /// <summary>
        /// Restores the default layout with both movement flags at Both, zeroes the dead zone and
        /// writes the file, which then holds only the two flag lines and the dead zone. The changed
        /// set must be cleared after the layout, because every SetBinding call in the layout marks
        /// its action.
        /// </summary>
        internal void Reset()
        {
            this.ClearBindings();
            this.MapDefaultLayout();
            this.ClearButtonSet();
            this.DeadZone = 0f;
            this.Save();
        }

        /// <summary>
        /// Same as Reset, but with one hand's layout, which also sets both movement sources to that
        /// hand's stick.
        /// </summary>
        internal void ResetForHand(bool isLeft)
        {
            this.ClearBindings();
            this.MapHandLayout(isLeft);
            this.ClearButtonSet();
            this.DeadZone = 0f;
            this.Save();
        }

        /// <summary>
        /// Call once per frame. After updating the edge state, it does one of three things: stays
        /// silent while _snapLoop counts down, works on a pending capture, or reports input. Every
        /// path assigns all three outputs; cool-down and capture frames report none.
        /// </summary>
        public void Poll(Microsoft.Xna.Framework.Input.GamePadState Xna_currentGamePadState, out Button button, out Vector2 LStickV, out Vector2 DPadV)
        {
            // The hash code of the button state is cast to a Buttons mask and used as the set of
            // held buttons.
            Buttons joyPos = (Buttons)Xna_currentGamePadState.Buttons.GetHashCode();
            var thumbSticks = Xna_currentGamePadState.ThumbSticks;
            // Newly pressed bits are those held now and not held last frame. Example: previous A,
            // now A|B, gives B.
            Buttons pressedButtons = (Buttons)((int)(joyPos) & ~(int)(_previousButtons));
            // Updated before the early returns, so a button held through the cool-down is not seen
            // as a new press afterwards.
            _previousButtons = joyPos;
            if (_snapLoop > 0)
            {
                _snapLoop--;
                button = Button.None;
                DPadV = Vector2.Zero;
                LStickV = Vector2.Zero;
                return;
            }
            // Capture mode. Move and PingMove accept any new stick direction or d-pad press and
            // add that source to their flags; every other action needs exactly one new button.
            if (_waitingForButton != Button.None)
            {
                bool found = false;
                switch (_waitingForButton)
                {
                    case Button.Move:
                        if (((int)pressedButtons & (int)(Buttons.LeftThumbstickLeft | Buttons.LeftThumbstickUp | Buttons.LeftThumbstickDown | Buttons.LeftThumbstickRight)) > 0)
                        {
                            // Flags are ORed in, so a non-blocking capture adds a source to those
                            // already set; only a blocking Rebind clears them first. The left
                            // stick is tested before the right stick and the d-pad.
                            MovementSideF |= StickMode.Left;
                            found = true;
                        }
                        else if (((int)pressedButtons & (int)(Buttons.RightThumbstickUp | Buttons.RightThumbstickDown | Buttons.RightThumbstickRight | Buttons.RightThumbstickLeft)) > 0)
                        {
                            MovementSideF |= StickMode.Right;
                            found = true;
                        }
                        else if (((int)pressedButtons & (int)(Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight)) > 0)
                        {
                            MovementSideF |= StickMode.Dpad;
                            found = true;
                        }

                        break;
                    case Button.PingMove:
                        if (((int)pressedButtons & (int)(Buttons.LeftThumbstickLeft | Buttons.LeftThumbstickUp | Buttons.LeftThumbstickDown | Buttons.LeftThumbstickRight)) > 0)
                        {
                            PingMovementSideF |= StickMode.Left;
                            found = true;
                        }
                        else if (((int)pressedButtons & (int)(Buttons.RightThumbstickUp | Buttons.RightThumbstickDown | Buttons.RightThumbstickRight | Buttons.RightThumbstickLeft)) > 0)
                        {
                            PingMovementSideF |= StickMode.Right;
                            found = true;
                        }
                        else if (((int)pressedButtons & (int)(Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight)) > 0)
                        {
                            PingMovementSideF |= StickMode.Dpad;
                            found = true;
                        }
                        break;
                    default:
                        {
                            if (pressedButtons != 0)
                            {
                                // Walks the single-bit values 1, 2, 4 … up to 2^30 and matches
                                // only when exactly one button went down. Two buttons pressed in
                                // the same frame match nothing, and the capture keeps waiting. Bit
                                // 31 is never matched.
                                for (uint t = 1u; t < 2147483648u; t *= 2u)
                                {
                                    if ((int)pressedButtons == t)
                                    {
                                        found = true;
                                        // An identical binding is not added again. The action's
                                        // existing bindings stay, so a capture adds to them rather
                                        // than replacing them.
                                        if (!_buttonDic.Contains(PairFactory.Create(pressedButtons, _waitingForButton)))
                                        {
                                            _buttonSet.Add((long)_waitingForButton);
                                            SetBinding(pressedButtons, _waitingForButton);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                // On success the callback runs before the capture state is cleared, then input is
                // muted for 10 polls and the profile is saved. Until a match arrives, each poll
                // returns no input.
                if (found)
                {
                    _buttonInputCallback?.Invoke();
                    _waitingForButton = Button.None;
                    _buttonInputCallback = null;
                    _snapLoop = 10;
                    this.Save();
                }
                button = Button.None;
                DPadV = Vector2.Zero;
                LStickV = Vector2.Zero;
                return;
            }
            // Normal mode. The two vectors come from their configured sources, and button is the
            // OR of every action whose full mask is held, so a mask such as _switchR|_switchL
            // needs both bits.
            LStickV = ReadStick(thumbSticks, MovementSideF, joyPos);
            DPadV = ReadStick(thumbSticks, PingMovementSideF, joyPos);
            button = Button.None;
            foreach (var item in _buttonDic)
            {
                if (((int)joyPos & (int)(item.First)) == (int)(item.First))
                {
                    button = button | item.Second;
                }
            }
        }

        /// <summary>
        /// Returns the glyph name for the highest-priority button in the mask and clears that bit,
        /// or null for an empty or unnamed mask. The order is A, B, Back, d-pad, shoulders, stick
        /// clicks, stick directions, triggers, Start, X, Y, then the two extra bits. Example: X|A
        /// yields "A" and leaves X. Subtracting works as clearing because each branch has just
        /// checked that the bit is set.
        /// </summary>
        static string TakeGlyphName(ref Buttons XNAButtons)
        {
            if (((int)XNAButtons & (int)(Buttons.A)) > 0)
            {
                XNAButtons -= Buttons.A;
                return "A";
            }
            
            else if (((int)XNAButtons & (int)(Buttons.B)) > 0)
            {
                XNAButtons -= Buttons.B;
                return "B";
            }else if (((int)XNAButtons & (int)(Buttons.Back)) > 0)
            {
                XNAButtons -= Buttons.Back;
                return "Select";
            }
            else if (((int)XNAButtons & (int)(Buttons.DPadDown)) > 0)
            {
                XNAButtons -= Buttons.DPadDown;
                return "DPAD_D";
            }
            else if (((int)XNAButtons & (int)(Buttons.DPadUp)) > 0)
            {
                XNAButtons -= Buttons.DPadUp;
                return "DPAD_U";
            }
            else if (((int)XNAButtons & (int)(Buttons.DPadRight)) > 0)
            {
                XNAButtons -= Buttons.DPadRight;
                return "DPAD_R";
            }
            else if (((int)XNAButtons & (int)(Buttons.DPadLeft)) > 0)
            {
                XNAButtons -= Buttons.DPadLeft;
                return "DPAD_L";
            }
            else if (((int)XNAButtons & (int)(Buttons.LeftShoulder)) > 0)
            {
                XNAButtons -= Buttons.LeftShoulder;
                return "LBump";
            }
            else if (((int)XNAButtons & (int)(Buttons.RightShoulder)) > 0)
            {
                XNAButtons -= Buttons.RightShoulder;
                return "RBump";
            }
            else if (((int)XNAButtons & (int)(Buttons.LeftStick)) > 0)
            {
                XNAButtons -= Buttons.LeftStick;
                return "L_PRESS";
            }
            else if (((int)XNAButtons & (int)(Buttons.RightStick)) > 0)
            {
                XNAButtons -= Buttons.RightStick;
                return "R_PRESS";
            }
            else if (((int)XNAButtons & (int)(Buttons.LeftThumbstickDown)) > 0 || ((int)XNAButtons & (int)(Buttons.LeftThumbstickUp)) > 0 ||
                ((int)XNAButtons & (int)(Buttons.LeftThumbstickRight)) > 0 || ((int)XNAButtons & (int)(Buttons.LeftThumbstickLeft)) > 0)
            {
                XNAButtons &= ~(Buttons.LeftThumbstickDown);
                XNAButtons &= ~(Buttons.LeftThumbstickUp);
                XNAButtons &= ~(Buttons.LeftThumbstickRight);
                XNAButtons &= ~(Buttons.LeftThumbstickLeft);
                return "L";
            }
            else if (((int)XNAButtons & (int)(Buttons.RightThumbstickDown)) > 0 || ((int)XNAButtons & (int)(Buttons.RightThumbstickUp)) > 0 ||
                ((int)XNAButtons & (int)(Buttons.RightThumbstickRight)) > 0 || ((int)XNAButtons & (int)(Buttons.RightThumbstickLeft)) > 0)
            {
                XNAButtons &= ~(Buttons.RightThumbstickDown);
                XNAButtons &= ~(Buttons.RightThumbstickUp);
                XNAButtons &= ~(Buttons.RightThumbstickRight);
                XNAButtons &= ~(Buttons.RightThumbstickLeft);
                return "R";
            }
            else if (((int)XNAButtons & (int)(Buttons.LeftTrigger)) > 0)
            {
                XNAButtons -= Buttons.LeftTrigger;
                return "LTrig";
            }
            else if (((int)XNAButtons & (int)(Buttons.RightTrigger)) > 0)
            {
                XNAButtons -= Buttons.RightTrigger;
                return "RTrig";
            }
            else if (((int)XNAButtons & (int)(Buttons.Start)) > 0)
            {
                XNAButtons -= Buttons.Start;
                return "Menu";
            }
            else if (((int)XNAButtons & (int)(Buttons.X)) > 0)
            {
                XNAButtons -= Buttons.X;
                return "X";
            }
            else if (((int)XNAButtons & (int)(Buttons.Y)) > 0)
            {
                XNAButtons -= Buttons.Y;
                return "Y";
            }
            else if (((int)XNAButtons & (int)(_switchL)) > 0)
            {
                return "SL";
            }else if (((int)XNAButtons & (int)(_switchR)) > 0)
            {
                return "SR";
            }
            return null;
        }

        /// <summary>
        /// Leaves _buttonSet and the dead zone as they are; callers reset those separately.
        /// </summary>
        void ClearBindings()
        {
            MovementSideF = StickMode.Both;
            PingMovementSideF = StickMode.Both;
            _buttonDic.Clear();
            _movementDic.Clear();
        }

        void ClearButtonSet()
        {
            _buttonSet.Clear();
        }

        /// <summary>
        /// Ungenerated 返回空table
        /// </summary>
        public List<SpriteAnimation> GetGlyphs(Button button, Delta delta)
        {
            // Builds one sprite per source or binding of the action. Movement actions list their
            // source flags; other actions list their bound masks. Results from repeated bindings
            // repeat too.
            List<SpriteAnimation> _TypeI_TextureList = new List<SpriteAnimation>();
            string path = "XBox/";
            // The sprite folder comes from the kind passed in, not from Type; kinds not listed
            // keep "XBox/".
            switch (delta)
            {
                case Delta.Disconnected:
                case Delta.Reconnecting:
                case Delta.Unplugged:
                    path = "Switch/";
                    break;
                case Delta.Wired:
                    path = "PS/";
                    break;
            }
            IGameHost TextureFactory = GameContext.GetCurrent().GetScreenManager();
            // Movement actions show one glyph per source flag, in the order L, R, DPAD; with no
            // flags the list is empty.
            if (button == Button.Move)
            {
                if (MovementSideF.HasFlag(StickMode.Left))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "L"));
                }
                if (MovementSideF.HasFlag(StickMode.Right))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "R"));
                }
                if (MovementSideF.HasFlag(StickMode.Dpad))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "DPAD"));
                }
                return _TypeI_TextureList;
            }
            else if (button == Button.PingMove)
            {
                if (PingMovementSideF.HasFlag(StickMode.Left))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "L"));
                }
                if (PingMovementSideF.HasFlag(StickMode.Right))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "R"));
                }
                if (PingMovementSideF.HasFlag(StickMode.Dpad))
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + "DPAD"));
                }
                return _TypeI_TextureList;
            }
            else if (!_movementDic.ContainsKey(button))
            {
                Log.Write("Missing button : " + button.ToString(), Log.LogLevel.Error);
                return _TypeI_TextureList;
            }
            // One glyph per bound mask, named by the first button in it; masks with no known name
            // are skipped.
            foreach (var btn in _movementDic[button])
            {
                Buttons xnaButtons = btn;
                string r = TakeGlyphName(ref xnaButtons);
                if (r != null)
                {
                    _TypeI_TextureList.Add(TextureFactory.FindNode(path + r));
                }
            }
            return _TypeI_TextureList;
        }

        /// <summary>
        /// Returns a single sprite for the action, or the "DEBUG" sprite when none can be named.
        /// </summary>
        public SpriteAnimation GetGlyph(Button button, Delta delta)
        {
            string path = "XBox/";
            switch (delta)
            {
                case Delta.Disconnected:
                case Delta.Reconnecting:
                case Delta.Unplugged:
                    path = "Switch/";
                    break;
                case Delta.Wired:
                    path = "PS/";
                    break;
            }
            IGameHost TextureFactory = GameContext.GetCurrent().GetScreenManager();
            if (button == Button.Move)
            {
                // HasFlag(Both) needs both stick bits. For Reconnecting and Unplugged this returns
                // Switch/Stick whatever the flags are. Only an exact Dpad value picks DPAD, and
                // Left, alone or with Dpad, picks L. Every other value, including None, falls
                // through to R.
                if (MovementSideF.HasFlag(StickMode.Both)||delta==Delta.Reconnecting||delta==Delta.Unplugged)
                {
                    return TextureFactory.FindNode("Switch/Stick");
                }
                else if (MovementSideF == StickMode.Dpad)
                {
                    return TextureFactory.FindNode(path + "DPAD");
                }
                else if (MovementSideF.HasFlag(StickMode.Left))
                {
                    return TextureFactory.FindNode(path + "L");
                }
                else
                {
                    return TextureFactory.FindNode(path + "R");
                }
            }
            else if (button == Button.Join)
            {
                // Join has its own sprite only for the Switch-family kinds; for the others it
                // falls through to the normal lookup.
                switch (delta)
                {
                    case Delta.Disconnected:
                    case Delta.Reconnecting:
                    case Delta.Unplugged:
                        return TextureFactory.FindNode("Switch/LB_RB");
                }
            }
            if (!_movementDic.ContainsKey(button))
            {
                Log.Write("Missing button : " + button.ToString(), Log.LogLevel.Error);
                return TextureFactory.FindNode("DEBUG");
            }
            // Only the first-bound mask is used. A list emptied by a blocking Rebind gives
            // FirstOrDefault as zero, TakeGlyphName returns null, and DEBUG is returned after
            // logging.
            var firstBtns = _movementDic[button];
            var firstBtn = firstBtns.FirstOrDefault();
            string r = TakeGlyphName(ref firstBtn);
            if (r == null)
            {
                Log.Write("Missing button : " + firstBtns.FirstOrDefault().ToString(), Log.LogLevel.Error);
                return TextureFactory.FindNode("DEBUG");
            }
            return TextureFactory.FindNode(path + r);
        }

        /// <summary>
        /// Writes the text profile: the PingMove flags, then the Move flags, then bindings of
        /// changed actions only, then the dead zone. Each changed action gets one "None:Action"
        /// line before its first binding, so Load first removes the layout's bindings for it, then
        /// adds the saved ones. Example: MainAction rebound to X gives "None:MainAction" followed
        /// by "X:MainAction".
        /// </summary>
        public void Save()
        {
            StringBuilder l_StringBuilder = new StringBuilder();
            l_StringBuilder.AppendLine(PingMovementSideF.ToString());
            l_StringBuilder.AppendLine(MovementSideF.ToString());
            // Copy of the changed set. Each action is removed from it when its None line is
            // written, so whatever remains has no bindings at all.
            HashSet<long> _buttonSet_TempClone = new HashSet<long>(_buttonSet, DelegateEqualityComparer<long>.Default());
            foreach (var KVP_Buttons_Button in _buttonDic)
            {
                if (_buttonSet.Contains((long)KVP_Buttons_Button.Second))
                {
                    if (_buttonSet_TempClone.Remove((long)KVP_Buttons_Button.Second))
                    {
                        l_StringBuilder.AppendLine($"None:{KVP_Buttons_Button.Second}");
                    }
                    string str = null;
                    if (KVP_Buttons_Button.First == _switchL)
                    {
                        str = "SwitchSL";
                    }
                    else if (KVP_Buttons_Button.First == _switchR)
                    {
                        str = "SwitchSR";
                    }
                    else
                    {
                        str = KVP_Buttons_Button.First.ToString();
                    }

                    l_StringBuilder.AppendLine($"{str}:{KVP_Buttons_Button.Second}");
                }
            }
            // Changed actions with no bindings left, such as after a blocking Rebind, are stored
            // as a lone None line so Load unbinds them.
            foreach (var item in _buttonSet_TempClone)
            {
                Button l_Button = (Button)item;
                l_StringBuilder.AppendLine($"None:{l_Button}");
            }
            // The dead zone line starts with $ so Load can tell it apart from binding lines.
            l_StringBuilder.AppendLine($"$DeadZone:{_deadZone}");
            GameApp.FileStorage.WriteText(_fileName + ".txt", l_StringBuilder.ToString());
        }

        /// <summary>
        /// Applies a profile on top of the current bindings without clearing them; the None lines
        /// written by Save do the removing. Returns false and changes nothing when the file is
        /// missing or has fewer than three lines. Otherwise it returns true, even if some lines
        /// were skipped. The storage calls are waited on by blocking on Result.
        /// </summary>
        public bool Load()
        {
            string fileName = _fileName + ".txt";
            if (!GameApp.FileStorage.Exists(fileName).Result)
            {
                return false;
            }

            var fileText = GameApp.FileStorage.ReadText(fileName).Result;

            string[] fileLines = fileText.Split('\n');

            if (fileLines.Length <3)
            {
                return false;
            }
            // An unparsable flag line keeps the current movement flags.
            if (Enum.TryParse(fileLines[0], out StickMode pingMovementFlags))
            {
                PingMovementSideF = pingMovementFlags;
            }
            if (Enum.TryParse(fileLines[1], out StickMode movementFlags))
            {
                MovementSideF = movementFlags;
            }

            foreach (var line in fileLines.Skip(2))
            {
                // Blank lines and lines starting with # are ignored.
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                if (line.StartsWith("$DeadZone:"))
                {
                    // Substring(10) skips the "$DeadZone:" prefix. The field is set directly, so
                    // no Save runs mid-load.
                    _deadZone = float.Parse(line.Substring(10));
                    continue;
                }
                else
                {
                    int index = line.IndexOf(':');
                    // The text left of the colon is the mask. An XNA Buttons name is tried first,
                    // then None (a zero mask, which unbinds), SwitchSR and SwitchSL; anything else
                    // is logged and the line skipped.
                    if (!Enum.TryParse<Buttons>(line.Substring(0, index), out Buttons xnaButton))
                    {
                        if (line.Substring(0, index) == "None")
                        {
                            xnaButton = 0;
                        }
                        else if (line.Substring(0, index) == "SwitchSR")
                        {
                            xnaButton = _switchR;
                        }
                        else if (line.Substring(0, index) == "SwitchSL")
                        {
                            xnaButton = _switchL;
                        }
                        else
                        {
                            Log.Write(string.Format("Unknown Button Enum {0}", line.Substring(0, index)), Log.LogLevel.Info);
                            continue;
                        }
                    }
                    // The text right of the colon must name an action, or the line is logged and
                    // skipped.
                    if (!Enum.TryParse(line.Substring(index + 1), out Button button))
                    {
                        Log.Write(string.Format("Unknown Action Enum {0}", line.Substring(index + 1)), Log.LogLevel.Info);
                        continue;
                    }
                    // Goes through SetBinding, so each loaded action is marked changed again and
                    // will be written by the next Save.
                    this.SetBinding(xnaButton, button);
                }
            }
            return true;
        }

        /// <summary>
        /// Each row lists a left-hand and a right-hand input for one action, and BindLeft or
        /// BindRight keeps one column. Both movement sources are set to that hand's stick. Bindings
        /// are added to any already present, so callers clear first when needed.
        /// </summary>
        void MapHandLayout(bool isLeft)
        {
            Action<Buttons, Buttons, Button> bind = null;
            if (isLeft)
            {
                bind = this.BindLeft;
                PingMovementSideF = StickMode.Left;
                MovementSideF = StickMode.Left;
            }
            else
            {
                bind = this.BindRight;
                PingMovementSideF = StickMode.Right;
                MovementSideF = StickMode.Right;
            }
            Buttons SP_A = Buttons.A;
            Buttons SP_B = Buttons.B;
            bind(Buttons.LeftThumbstickRight, Buttons.RightThumbstickRight, Button.MenuRight);
            bind(Buttons.LeftThumbstickLeft, Buttons.RightThumbstickLeft, Button.MenuLeft);
            bind(Buttons.LeftThumbstickUp, Buttons.RightThumbstickUp, Button.MenuUp);
            bind(Buttons.LeftThumbstickDown, Buttons.RightThumbstickDown, Button.MenuDown);
            bind(Buttons.LeftThumbstickRight, Buttons.RightThumbstickRight, Button.GameRight);
            bind(Buttons.LeftThumbstickLeft, Buttons.RightThumbstickLeft, Button.GameLeft);
            bind(Buttons.LeftThumbstickUp, Buttons.RightThumbstickUp, Button.GameUp);
            bind(Buttons.LeftThumbstickDown, Buttons.RightThumbstickDown, Button.GameDown);
            bind(Buttons.DPadDown, SP_A, Button.MainAction);
            bind(Buttons.LeftShoulder, Buttons.RightShoulder, Button.MainAction);
            bind(Buttons.DPadLeft, Buttons.X, Button.SecondaryAction);
            bind(Buttons.DPadLeft, Buttons.X, Button.ChangeCharacter1);
            bind(Buttons.DPadUp, Buttons.Y, Button.ChangeCharacter2);
            bind(Buttons.DPadDown, SP_A, Button.MenuAccept);
            bind(Buttons.DPadRight, SP_B, Button.MenuBack);
            bind(Buttons.DPadRight, SP_B, Button.TextInputBack);
            bind(Buttons.DPadRight, SP_B, Button.Dash);
            bind(Buttons.DPadUp, Buttons.Y, Button.Help);
            bind(Buttons.Back, Buttons.Start, Button.Menu);
            bind(Buttons.LeftTrigger, Buttons.RightTrigger, Button.EmojiTrigger);
            bind(Buttons.LeftStick, Buttons.RightStick, Button.EmojiModifier);
            bind(Buttons.LeftShoulder, Buttons.RightShoulder, Button.Join);
            bind(Buttons.LeftShoulder, Buttons.RightTrigger, Button.ReplayFaster);
            bind(Buttons.LeftTrigger, Buttons.RightShoulder, Button.ReplaySlower);
            bind(Buttons.DPadRight, SP_B, Button.ReplayHalt);
            bind(Buttons.DPadDown, SP_A, Button.ReplayResume);
        }

        /// <summary>
        /// Used by MapDefaultLayout for the Reconnecting and Unplugged kinds. Reconnecting gets a
        /// table built on the left stick, d-pad and Back; any other kind gets one built on the
        /// right stick, face buttons and Start. Join is bound to _switchR|_switchL, so Poll reports
        /// it only when both are held. Movement flags are left as they were.
        /// </summary>
        void MapSingleJoyConLayout()
        {
            if (Type == Delta.Reconnecting)
            {
                this.SetBinding(Buttons.LeftThumbstickRight, Button.MenuRight);
                this.SetBinding(Buttons.LeftThumbstickLeft, Button.MenuLeft);
                this.SetBinding(Buttons.LeftThumbstickUp, Button.MenuUp);
                this.SetBinding(Buttons.LeftThumbstickDown, Button.MenuDown);

                this.SetBinding(Buttons.LeftThumbstickRight, Button.GameRight);
                this.SetBinding(Buttons.LeftThumbstickLeft, Button.GameLeft);
                this.SetBinding(Buttons.LeftThumbstickUp, Button.GameUp);
                this.SetBinding(Buttons.LeftThumbstickDown, Button.GameDown);

                this.SetBinding(Buttons.DPadRight, Button.MainAction);
                this.SetBinding(Buttons.Back, Button.Menu);
                this.SetBinding(Buttons.DPadRight, Button.MenuAccept);
                this.SetBinding(Buttons.DPadDown, Button.MenuBack);
                this.SetBinding(Buttons.DPadDown, Button.TextInputBack);

                this.SetBinding(Buttons.DPadDown, Button.Dash);
                this.SetBinding(Buttons.DPadUp, Button.Help);

                this.SetBinding(Buttons.DPadLeft, Button.SecondaryAction);
                this.SetBinding(Buttons.DPadLeft, Button.ChangeCharacter1);
                this.SetBinding(Buttons.DPadUp, Button.ChangeCharacter2);

                this.SetBinding(_switchR, Button.ReplayFaster);
                this.SetBinding(_switchL, Button.ReplaySlower);
                this.SetBinding(Buttons.DPadDown, Button.ReplayHalt);

                this.SetBinding(Buttons.LeftShoulder, Button.Zoom);
                this.SetBinding(Buttons.LeftShoulder, Button.Cheat);
                this.SetBinding(Buttons.DPadRight, Button.ReplayResume);
                this.SetBinding(Buttons.DPadDown, Button.PingCancel);

                this.SetBinding(_switchR, Button.EmojiTrigger2);
                this.SetBinding(_switchL, Button.EmojiTrigger);
                this.SetBinding(Buttons.LeftStick, Button.EmojiModifier);
                this.SetBinding(_switchR | _switchL, Button.Join);

                this.SetBinding(Buttons.LeftTrigger, Button.PingStart);
                this.SetBinding(Buttons.LeftShoulder, Button.Zoom);
                this.SetBinding(Buttons.DPadRight, Button.PingAccept);
                return;
            }
            this.SetBinding(Buttons.RightThumbstickRight, Button.MenuRight);
            this.SetBinding(Buttons.RightThumbstickLeft, Button.MenuLeft);
            this.SetBinding(Buttons.RightThumbstickUp, Button.MenuUp);
            this.SetBinding(Buttons.RightThumbstickDown, Button.MenuDown);

            this.SetBinding(Buttons.RightThumbstickRight, Button.GameRight);
            this.SetBinding(Buttons.RightThumbstickLeft, Button.GameLeft);
            this.SetBinding(Buttons.RightThumbstickUp, Button.GameUp);
            this.SetBinding(Buttons.RightThumbstickDown, Button.GameDown);

            this.SetBinding(Buttons.X, Button.MainAction);
            this.SetBinding(Buttons.Start, Button.Menu);
            this.SetBinding(Buttons.X, Button.MenuAccept);
            this.SetBinding(Buttons.A, Button.MenuBack);
            this.SetBinding(Buttons.A, Button.TextInputBack);

            this.SetBinding(Buttons.A, Button.Dash);
            this.SetBinding(Buttons.Y, Button.Help);

            this.SetBinding(Buttons.B, Button.SecondaryAction);
            this.SetBinding(Buttons.B, Button.ChangeCharacter1);
            this.SetBinding(Buttons.Y, Button.ChangeCharacter2);

            this.SetBinding(_switchR, Button.ReplayFaster);
            this.SetBinding(_switchL, Button.ReplaySlower);
            this.SetBinding(Buttons.A, Button.ReplayHalt);

            this.SetBinding(Buttons.RightShoulder, Button.Zoom);
            this.SetBinding(Buttons.RightShoulder, Button.Cheat);
            this.SetBinding(Buttons.X, Button.ReplayResume);
            this.SetBinding(Buttons.A, Button.PingCancel);

            this.SetBinding(_switchR, Button.EmojiTrigger2);
            this.SetBinding(_switchL, Button.EmojiTrigger);
            this.SetBinding(Buttons.RightStick, Button.EmojiModifier);
            this.SetBinding(_switchR | _switchL, Button.Join);

            this.SetBinding(Buttons.RightTrigger, Button.PingStart);
            this.SetBinding(Buttons.X, Button.PingAccept);
            this.SetBinding(Buttons.RightShoulder, Button.Zoom);
        }

        /// <summary>
        /// Adds the default bindings for Type. Menu directions accept the d-pad and both sticks,
        /// and game directions accept either stick, since an action may hold any number of masks
        /// and Poll ORs them. A drives several actions at once, which Poll reports together.
        /// </summary>
        public void MapDefaultLayout()
        {
            if (Type == Delta.Reconnecting||Type==Delta.Unplugged)
            {
                this.MapSingleJoyConLayout();
                return;
            }
            Buttons SP_A = Buttons.A;
            Buttons SP_B = Buttons.B;
            this.SetBinding(Buttons.DPadUp, Button.MenuUp);
            this.SetBinding(Buttons.DPadDown, Button.MenuDown);
            this.SetBinding(Buttons.DPadLeft, Button.MenuLeft);
            this.SetBinding(Buttons.DPadRight, Button.MenuRight);

            this.SetBinding(Buttons.RightThumbstickRight, Button.MenuRight);
            this.SetBinding(Buttons.RightThumbstickLeft, Button.MenuLeft);
            this.SetBinding(Buttons.RightThumbstickUp, Button.MenuUp);
            this.SetBinding(Buttons.RightThumbstickDown, Button.MenuDown);

            this.SetBinding(Buttons.RightThumbstickRight, Button.GameRight);
            this.SetBinding(Buttons.RightThumbstickLeft, Button.GameLeft);
            this.SetBinding(Buttons.RightThumbstickUp, Button.GameUp);
            this.SetBinding(Buttons.RightThumbstickDown, Button.GameDown);

            this.SetBinding(Buttons.LeftThumbstickRight, Button.MenuRight);
            this.SetBinding(Buttons.LeftThumbstickLeft, Button.MenuLeft);
            this.SetBinding(Buttons.LeftThumbstickUp, Button.MenuUp);
            this.SetBinding(Buttons.LeftThumbstickDown, Button.MenuDown);

            this.SetBinding(Buttons.LeftThumbstickRight, Button.GameRight);
            this.SetBinding(Buttons.LeftThumbstickLeft, Button.GameLeft);
            this.SetBinding(Buttons.LeftThumbstickUp, Button.GameUp);
            this.SetBinding(Buttons.LeftThumbstickDown, Button.GameDown);

            this.SetBinding(SP_A, Button.MainAction);
            this.SetBinding(Buttons.Start, Button.Menu);
            this.SetBinding(SP_A, Button.MenuAccept);
            this.SetBinding(SP_B, Button.MenuBack);
            this.SetBinding(SP_B, Button.TextInputBack);

            this.SetBinding(SP_B, Button.Dash);
            this.SetBinding(Buttons.Y, Button.Help);

            this.SetBinding(Buttons.X, Button.SecondaryAction);
            this.SetBinding(Buttons.X, Button.ChangeCharacter1);
            this.SetBinding(Buttons.Y, Button.ChangeCharacter2);

            this.SetBinding(Buttons.RightShoulder, Button.ReplayFaster);
            this.SetBinding(Buttons.LeftShoulder, Button.ReplaySlower);
            this.SetBinding(SP_B, Button.ReplayHalt);

            this.SetBinding(Buttons.Back, Button.Zoom);
            this.SetBinding(Buttons.Back, Button.Cheat);
            this.SetBinding(SP_A, Button.ReplayResume);

            this.SetBinding(Buttons.RightStick, Button.PingStart);
            this.SetBinding(SP_A, Button.PingAccept);
            this.SetBinding(SP_B, Button.PingCancel);

            this.SetBinding(Buttons.DPadUp, Button.Emoji1);
            this.SetBinding(Buttons.DPadRight, Button.Emoji3);
            this.SetBinding(Buttons.DPadDown, Button.Emoji5);
            this.SetBinding(Buttons.DPadLeft, Button.Emoji7);

            this.SetBinding(Buttons.LeftTrigger, Button.EmojiTrigger);
            this.SetBinding(Buttons.RightTrigger, Button.EmojiTrigger2);
            this.SetBinding(Buttons.LeftStick, Button.EmojiModifier);
            this.SetBinding(Buttons.RightStick, Button.EmojiModifier);
            this.SetBinding(SP_A, Button.Join);
        }

        /// <summary>
        /// File stem for each controller kind. Create uses it directly, CreateForHand adds _Left or
        /// _Right, and unlisted kinds share "None".
        /// </summary>
        static string GetProfileName(Delta delta)
        {
            switch (delta)
            {
                case Delta.Disconnected:
                    return "Switch";
                case Delta.Reconnecting:
                    return "SwitchLeft";
                case Delta.Unplugged:
                    return "SwitchRight";
                case Delta.Wireless:
                    return "Xbox";
                case Delta.Wired:
                    return "PS4";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Order matters here. The layout is mapped, and the changed set is cleared so layout
        /// bindings are not saved. Then the name is set and the profile is loaded over the layout.
        /// A missing profile leaves the plain layout.
        /// </summary>
        public static ButtonMapper Create(Delta delta)
        {
            ButtonMapper buttonMapper = new ButtonMapper(delta);
            buttonMapper.MapDefaultLayout();
            buttonMapper.ClearButtonSet();
            buttonMapper._fileName = GetProfileName(delta);
            buttonMapper.Load();
            return buttonMapper;
        }

        /// <summary>
        /// If the hand profile cannot be loaded, a second name built from the enum's own name is
        /// tried. The file name is then set back, so later saves go to the first name.
        /// </summary>
        public static ButtonMapper CreateForHand(Delta delta, bool isLeft)
        {
            ButtonMapper buttonMapper = new ButtonMapper(delta);
            buttonMapper.MapHandLayout(isLeft);
            buttonMapper.ClearButtonSet();
            buttonMapper._fileName = GetProfileName(delta) + "_" + (isLeft ? "Left" : "Right");
            if (!buttonMapper.Load())
            {
                buttonMapper._fileName = $"{delta}_{(isLeft ? "Left" : "Right")}";
                buttonMapper.Load();
                buttonMapper._fileName = GetProfileName(delta) + "_" + (isLeft ? "Left" : "Right");
            }


            return buttonMapper;
        }

        /// <summary>
        /// Rebinds one action. Blocking mode unbinds it at once (for Move or PingMove it also
        /// clears the movement flags), marks it changed, runs the callback and saves. Non-blocking
        /// mode arms a capture that Poll finishes on the next new press after the 5-poll mute; that
        /// capture adds a binding rather than replacing the existing ones.
        /// </summary>
        public void Rebind(Button qP_Button, bool IsBlocking, Action qP_Action)
        {
            _snapLoop = 5;
            if (IsBlocking)
            {
                if (qP_Button == Button.Move)
                {
                    MovementSideF = StickMode.None;
                }
                else if (qP_Button == Button.PingMove)
                {
                    PingMovementSideF = StickMode.None;
                }
                _buttonDic.RemoveAll(P => P.Second == qP_Button);
                List<Buttons> l_list;
                if (_movementDic.TryGetValue(qP_Button, out l_list))
                {
                    // The index list is emptied rather than removed, so glyph lookups see an
                    // action bound to nothing instead of a missing one.
                    l_list.Clear();
                }
                // Marking it changed makes Save write a lone None line, so the unbinding survives
                // a reload.
                _buttonSet.Add((long)qP_Button);

                qP_Action?.Invoke();
                this.Save();
            }
            else
            {
                _waitingForButton = qP_Button;
                _buttonInputCallback = qP_Action;
            }
        }

        /// <summary>
        /// Used by MapHandLayout; keeps the left-hand input and ignores q_Right.
        /// </summary>
        void BindLeft(Buttons q_Left, Buttons q_Right, Button q_Action)
        {
            this.SetBinding(q_Left, q_Action);
        }
        /// <summary>
        /// Used by MapHandLayout; keeps the right-hand input and ignores q_Left.
        /// </summary>
        void BindRight(Buttons q_Left, Buttons q_Right, Button q_Action)
        {
            this.SetBinding(q_Right, q_Action);
        }
    }
}
