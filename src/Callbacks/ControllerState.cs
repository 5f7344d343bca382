/*
 * Holds one device's input for a frame: which buttons are down, which went down or up since the
 * previous update, the pressure and two stick vectors. Update computes the edges against the old
 * button set before replacing it. The query methods read those edges or drive two countdowns for
 * repeat and long-press timing. Each countdown runs only while something queries it between
 * updates, and an update with no query stops it. The static masks group the buttons used in
 * gameplay, menus and replay.
 */
using Microsoft.Xna.Framework;
using Protocols;
using System;

namespace Callbacks
{
    public class ControllerState
    {
        /// <summary>
        /// Default repeat interval for TapPressed; SetHoldDuration overrides it and ResetHold
        /// restores it.
        /// </summary>
        private const float RepeatDelay = 0.15f;

        /// <summary>
        /// This interval is shared by TryHold and ConsumeHold.
        /// </summary>
        private const float PressedRepeatDelay = 0.2f;

        /// <summary>
        /// In the constructors, pressure above this adds SecondaryAction to the held set; Update
        /// does not apply this rule.
        /// </summary>
        public const float DeadZone = 0.1f;

        private float pressure;

        private Button buttons;

        private Button pressedButtons;

        private Button releasedButtons;

        private Vector2 stick;

        private Vector2 secondaryStick;

        private bool hasSecondaryAction;

        /// <summary>
        /// A query sets this during the frame and Update consumes it. Update ticks the matching
        /// countdown only if the flag was set and stops the countdown otherwise.
        /// </summary>
        private bool repeatUsed;

        private bool pressedRepeatUsed;

        public int PacketNumber;

        public float GetPressure()
        {
            return pressure;
        }

        private void SetPressure(float value)
        {
            pressure = value;
        }

        public Button GetButtons()
        {
            return buttons;
        }

        private void SetButtons(Button value)
        {
            buttons = value;
        }

        public Button GetPressedButtons()
        {
            return pressedButtons;
        }

        public void SetPressedButtons(Button value)
        {
            pressedButtons = value;
        }

        public Button GetReleasedButtons()
        {
            return releasedButtons;
        }

        private void SetReleasedButtons(Button value)
        {
            releasedButtons = value;
        }

        public Vector2 GetStick()
        {
            return stick;
        }

        private void SetStick(Vector2 value)
        {
            stick = value;
        }

        public Vector2 GetSecondaryStick()
        {
            return secondaryStick;
        }

        private void SetSecondaryStick(Vector2 value)
        {
            secondaryStick = value;
        }

        public bool GetHasSecondaryAction()
        {
            return hasSecondaryAction;
        }

        private void SetHasSecondaryAction(bool value)
        {
            hasSecondaryAction = value;
        }

        /// <summary>
        /// The edges are taken against previous after the chained constructor has applied the
        /// pressure rule. Example: previous MenuLeft|MenuUp (3) and now MenuUp|MenuRight (6) give
        /// pressed = 6 &amp; ~3 = MenuRight and released = ~6 &amp; 3 = MenuLeft.
        /// </summary>
        public ControllerState(Button pressed, float strength, Vector2 look, ControllerState previous) : this(pressed, strength, look)
        {
            SetPressedButtons(GetButtons() & ~previous.GetButtons());
            SetReleasedButtons(~GetButtons() & previous.GetButtons());
        }

        private Countdown repeatCooldown = new Countdown(RepeatDelay, Priority.Low, null, false);

        private Countdown pressedRepeatCooldown = new Countdown(PressedRepeatDelay, Priority.Low, null, false);

        public ControllerState(Button pressed, float strength, Vector2 look)
        {
            SetPressure(strength);
            if (strength > DeadZone)
            {
                pressed |= Button.SecondaryAction;
            }
            SetButtons(pressed);
            SetStick(look);
        }

        public void Update(Button pressed, float strength, Vector2 look, Vector2 rawLook, GameTime gameTime, bool secondaryAction)
        {
            SetHasSecondaryAction(secondaryAction);
            // The edges must be computed before SetButtons replaces the old set; afterwards both
            // would come out empty.
            SetPressedButtons(pressed & ~GetButtons());
            SetReleasedButtons(~pressed & GetButtons());
            SetPressure(strength);
            SetButtons(pressed);
            SetStick(look);
            SetSecondaryStick(rawLook);
            // A countdown advances only if something queried it since the last Update. Otherwise
            // it is stopped, so the next query starts it fresh.
            if (repeatUsed)
            {
                repeatCooldown.Update(gameTime);
                repeatUsed = false;
            }
            else
            {
                repeatCooldown.Stop();
            }
            if (pressedRepeatUsed)
            {
                pressedRepeatCooldown.Update(gameTime);
                pressedRepeatUsed = false;
                return;
            }
            pressedRepeatCooldown.Stop();
        }

        /// <summary>
        /// Every bit must be down, so IsDown(Emoji1) needs both of its bits and IsDown(None) is
        /// always true.
        /// </summary>
        public bool IsDown(Button button)
        {
            return (GetButtons() & button) == button;
        }

        /// <summary>
        /// Every bit must be up, so for a multi-bit button this is not the negation of IsDown.
        /// </summary>
        public bool IsUp(Button button)
        {
            return (~GetButtons() & button) == button;
        }

        public void SetHoldDuration(float duration)
        {
            repeatCooldown.Duration = duration;
        }

        public void ResetHold()
        {
            repeatCooldown.Duration = RepeatDelay;
        }

        /// <summary>
        /// One countdown serves every button. If the button is held and the countdown is not
        /// running, it starts and the query fires. If the countdown is running and has expired, it
        /// stops and the query returns false, so the next query restarts it and fires. The first
        /// query therefore fires at once and later ones about once per interval.
        /// </summary>
        public bool TapPressed(Button button)
        {
            if (IsDown(button))
            {
                repeatUsed = true;
                if (!repeatCooldown.IsRunning)
                {
                    repeatCooldown.Start();
                    return true;
                }
                if (repeatCooldown.IsExpired)
                {
                    repeatCooldown.Stop();
                }
            }
            return false;
        }

        /// <summary>
        /// The first query while held starts the countdown and returns false. Once the countdown
        /// has expired, every query returns true, since nothing here stops it.
        /// </summary>
        public bool TryHold(Button button)
        {
            if (IsDown(button))
            {
                pressedRepeatUsed = true;
                if (!pressedRepeatCooldown.IsRunning)
                {
                    pressedRepeatCooldown.Start();
                }
                else if (pressedRepeatCooldown.IsExpired)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like TryHold but stops the countdown when it fires. After that the next query
        /// restarts it, so a held button yields true once per interval instead of continuously.
        /// </summary>
        public bool ConsumeHold(Button button)
        {
            if (IsDown(button))
            {
                pressedRepeatUsed = true;
                if (!pressedRepeatCooldown.IsRunning)
                {
                    pressedRepeatCooldown.Start();
                }
                else if (pressedRepeatCooldown.IsExpired)
                {
                    pressedRepeatCooldown.Stop();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false outright when there is no press edge. Otherwise it is true when every bit
        /// of button is in the edge set, so None returns true whenever any edge exists.
        /// </summary>
        public bool TakePressed(Button button, bool erase = false)
        {
            if (GetPressedButtons() != 0)
            {
                bool result = (GetPressedButtons() & button) == button;
                if (erase)
                {
                    SetPressedButtons(GetPressedButtons() & ~button);
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Clears only the edges; held buttons, sticks and pressure stay as they are.
        /// </summary>
        public void ClearButtons()
        {
            SetPressedButtons(Button.None);
            SetReleasedButtons(Button.None);
        }

        /// <summary>
        /// There is no empty-edge check here, so TakeReleased(None) is always true.
        /// </summary>
        public bool TakeReleased(Button button, bool erase = false)
        {
            bool result = (GetReleasedButtons() & button) == button;
            if (erase)
            {
                SetReleasedButtons(GetReleasedButtons() & ~button);
            }
            return result;
        }

        /// <summary>
        /// Compares squared lengths to avoid a square root. The test is strict: a stick of (0.06,
        /// 0.08), length 0.1, does not count as moving at the default threshold.
        /// </summary>
        public bool IsMoving(float absoluteThreshold = 0.1f)
        {
            return GetStick().LengthSquared() > absoluteThreshold * absoluteThreshold;
        }

        /// <summary>
        /// These masks cover whole groups, so test them with a bitwise and rather than IsDown,
        /// which needs every bit down.
        /// </summary>
        public static Button GameplayButtons = Button.MainAction | Button.SecondaryAction | Button.Dash | Button.Menu | Button.Help | Button.GameLeft | Button.GameRight | Button.GameUp | Button.GameDown;

        public static Button MenuButtons = Button.MenuLeft | Button.MenuUp | Button.MenuRight | Button.MenuDown | Button.MenuAccept | Button.MenuBack;

        public static Button ReplayButtons = Button.ReplayFaster | Button.ReplaySlower | Button.ReplayHalt | Button.ReplayResume;

        /// <summary>
        /// Emoji1 to Emoji8 and EmojiTrigger2/3 each carry the EmojiTrigger bit 0x10000000 plus one
        /// more bit; for example, Emoji1 = 0x10000000 | 0x20000000. As a result, EmojiTrigger reads
        /// as down whenever any of them is held. All sets bits 0 through 52, up to RespawnBot.
        /// </summary>
        [Flags]
        public enum Button : ulong
        {
            None = 0uL,
            MenuLeft = 1uL,
            MenuUp = 2uL,
            MenuRight = 4uL,
            MenuDown = 8uL,
            MainAction = 0x10,
            MenuAccept = 0x20,
            MenuBack = 0x40,
            SecondaryAction = 0x80,
            Dash = 0x100,
            Menu = 0x200,
            Help = 0x400,
            Join = 0x800,
            GameLeft = 0x1000,
            GameRight = 0x2000,
            GameUp = 0x4000,
            GameDown = 0x8000,
            ReplayFaster = 0x10000,
            ReplaySlower = 0x20000,
            ReplayHalt = 0x40000,
            ReplayResume = 0x80000,
            Cheat = 0x100000,
            Move = 0x200000,
            ChatOpen = 0x400000,
            ChatSend = 0x800000,
            ChatClose = 0x1000000,
            PingStart = 0x2000000,
            PingCancel = 0x4000000,
            PingAccept = 0x8000000,
            EmojiTrigger = 0x10000000,
            Emoji1 = 0x30000000,
            Emoji2 = 0x50000000,
            Emoji3 = 0x90000000,
            Emoji4 = 0x110000000L,
            Emoji5 = 0x210000000L,
            Emoji6 = 0x410000000L,
            Emoji7 = 0x810000000L,
            Emoji8 = 0x1010000000L,
            EmojiModifier = 0x2000000000L,
            EmojiTrigger2 = 0x4010000000L,
            EmojiTrigger3 = 0x8010000000L,
            TextInputBack = 0x10000000000L,
            PingLeft = 0x20000000000L,
            PingRight = 0x40000000000L,
            PingUp = 0x80000000000L,
            PingDown = 0x100000000000L,
            Zoom = 0x200000000000L,
            PingMove = 0x400000000000L,
            ChangeCharacter1 = 0x800000000000L,
            ChangeCharacter2 = 0x1000000000000L,
            EmojiModifier2 = 0x2000000000000L,
            EmojiBotModifier = 0x4000000000000L,
            Respawn = 0x8000000000000L,
            RespawnBot = 0x10000000000000L,
            All = 0x1FFFFFFFFFFFFFL
        }
    }
}
