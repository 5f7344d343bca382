/*
 * Reads a gamepad port through a ButtonMapper into a reused ControllerState, adding connection
 * tracking, timed rumble and auto-repeat of held directions. Update checks the port's connection,
 * polls the mapper, then re-injects held directions as fresh presses whenever a 0.2 countdown,
 * restarted by each directional press, expires. A pad splits into two SideControllers that read
 * the same port through one-hand mappers, share its motors through Vibration and follow its
 * enabled state. The mapper and layout type are set only by this class's own GetLeft, which must
 * run before the mapper-dependent members.
 */
using App.Contracts;
using Callbacks;
using Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Protocols;
using Statistics;
using System;
using System.Collections.Generic;

namespace Profiles
{
    public class GamePadController : Controller
    {
        public int UserIndex;

        public int Port;

        private float Lx;

        private float Ly;

        private ButtonMapper Inputs;

        /// <summary>
        /// This flag is static and shared by every pad. The new IsEnabled and SetEnabled hide the
        /// base per-instance ones, so inside this class a bare IsEnabled() gates only vibration,
        /// while base.IsEnabled() is the instance state.
        /// </summary>
        private static bool Enabled = true;

        /// <summary>
        /// Starts as Wireless, so a new pad reports connected until GetLeft replaces the type.
        /// </summary>
        private Delta gamePadType = Delta.Wireless;

        private Countdown HorizontalBuffer = new Countdown(0.2f, Priority.Low, null, false);

        private Countdown VerticalBuffer = new Countdown(0.2f, Priority.Low, null, false);

        private Countdown VibrationCooldown = new Countdown(1f, Priority.Low, null, false);

        private ControllerState Replayable = new ControllerState(ControllerState.Button.None, 0f, Vector2.Zero);

        public new static bool IsEnabled()
        {
            return Enabled;
        }

        public new static void SetEnabled(bool value)
        {
            Enabled = value;
        }

        public override bool IsConnected()
        {
            return gamePadType == Delta.Wireless || gamePadType == Delta.Wired;
        }

        public override bool IsSplit()
        {
            return false;
        }

        public override bool CanSplit()
        {
            return true;
        }

        /// <summary>
        /// Pressure here is the mapper's dead zone, so the mapper must exist first.
        /// </summary>
        public override float GetPressure()
        {
            return Inputs.DeadZone;
        }

        public override void SetPressure(float value)
        {
            Inputs.DeadZone = value;
        }

        public GamePadController(int userIndex, int port)
        {
            UserIndex = userIndex;
            Port = port;
        }

        public override string Describe()
        {
            return $"{(IsSplit() ? "Split_" : "")}{GetType().Name}#{Port}[user:{UserIndex}]";
        }

        /// <summary>
        /// When this instance is disabled, each call returns a new empty state. Callers then see
        /// nothing held, and any change made to that state is lost.
        /// </summary>
        public override ControllerState GetState()
        {
            if (!base.IsEnabled())
            {
                return new ControllerState(ControllerState.Button.None, 0f, Vector2.Zero);
            }
            return Replayable;
        }

        public override bool IsUsable()
        {
            return base.IsUsable() && !IsSplitted();
        }

        protected override void Update(GameTime gameTime, InputState globlaInputs)
        {
            // Motor shutoff comes first so a rumble ends on time even on frames that return early
            // below.
            VibrationCooldown.Update(gameTime);
            if (VibrationCooldown.IsExpired)
            {
                if (IsEnabled())
                {
                    GamePadHelper.SetVibration(Port, 0f, 0f);
                }
                VibrationCooldown.Stop();
            }
            // If the pad is not connected while enabled, it raises Disconnected, which disables
            // it. If it is connected while disabled, it is re-enabled and this frame carries on.
            // Otherwise a disabled pad does nothing.
            bool connected = globlaInputs.IsConnected(Port);
            if (!connected && base.IsEnabled())
            {
                Disconnected?.Invoke(this);
                return;
            }
            if (connected && !base.IsEnabled())
            {
                base.SetEnabled(true);
            }
            else if (!base.IsEnabled())
            {
                return;
            }
            // These read the edges from the previous Update, so a fresh directional press restarts
            // the 0.2 countdown.
            if ((Replayable.GetPressedButtons() & (ControllerState.Button.GameLeft | ControllerState.Button.GameRight)) != 0)
            {
                HorizontalBuffer.Stop();
                HorizontalBuffer.Start();
            }
            if ((Replayable.GetPressedButtons() & (ControllerState.Button.GameUp | ControllerState.Button.GameDown)) != 0)
            {
                VerticalBuffer.Stop();
                VerticalBuffer.Start();
            }
            HorizontalBuffer.Update(gameTime);
            VerticalBuffer.Update(gameTime);
            float a = 0f;
            ControllerState.Button b = ControllerState.Button.None;
            Vector2 vector = Vector2.Zero;
            Vector2 vector2 = Vector2.Zero;
            GamePadState gamePadState = globlaInputs.GamePads()[Port];
            Replayable.PacketNumber = gamePadState.PacketNumber;
            // With no mapper yet, the outputs stay None and zero.
            Inputs?.Poll(gamePadState, out b, out vector, out vector2);
            // Join is stripped from the polled buttons while this pad is not usable.
            if (!IsUsable())
            {
                b &= ~ControllerState.Button.Join;
            }
            Replayable.Update(b, a, vector, vector2, gameTime, false);
            // Once the countdown runs out, directions still held are added back as press edges.
            // Those edges restart the countdown on the next frame, so holding GameLeft yields a
            // new press about every 0.2. Held menu directions are injected here too.
            if (HorizontalBuffer.IsExpired)
            {
                Replayable.SetPressedButtons(Replayable.GetPressedButtons() | Replayable.GetButtons() & (ControllerState.Button.MenuLeft | ControllerState.Button.MenuRight | ControllerState.Button.GameLeft | ControllerState.Button.GameRight));
                HorizontalBuffer.Stop();
            }
            if (VerticalBuffer.IsExpired)
            {
                Replayable.SetPressedButtons(Replayable.GetPressedButtons() | Replayable.GetButtons() & (ControllerState.Button.MenuUp | ControllerState.Button.MenuDown | ControllerState.Button.GameUp | ControllerState.Button.GameDown));
                VerticalBuffer.Stop();
            }
        }

        /// <summary>
        /// Port is the key, so swapping changes Equals and GetHashCode for both pads.
        /// </summary>
        public void SwapWith(GamePadController other)
        {
            int port = other.Port;
            int userIndex = other.UserIndex;
            other.Port = Port;
            other.UserIndex = UserIndex;
            Port = port;
            UserIndex = userIndex;
        }

        /// <summary>
        /// This hides Controller.GetLeft, so calls through a Controller reference still return the
        /// split child. It takes the stored layout override and builds the mapper only when the
        /// port reports connected.
        /// </summary>
        internal new void GetLeft()
        {
            if (GamePadHelper.GetState(Port).IsConnected)
            {
                gamePadType = GameApp.FileStorage.OverrideGamepadLayout(Port, gamePadType);
                Inputs = ButtonMapper.Create(gamePadType);
            }
        }

        protected override void Reset()
        {
        }

        public override object GetKey()
        {
            return Port;
        }

        public override int GetId()
        {
            return Port;
        }

        public override SpriteAnimation GetButtonBinding(ControllerState.Button button)
        {
            if (Inputs != null)
            {
                return Inputs.GetGlyph(button, gamePadType);
            }
            // Without a mapper, the animation found under the string "DEBUG" is returned.
            return logger.FindNode("DEBUG");
        }

        public override List<SpriteAnimation> GetButtonBindings(ControllerState.Button button)
        {
            if (Inputs != null)
            {
                return Inputs.GetGlyphs(button, gamePadType);
            }
            return new List<SpriteAnimation>();
        }

        /// <summary>
        /// Restarts the cooldown with the new duration; Update zeroes both motors when it expires.
        /// The static flag gates only the motor call, not the timer.
        /// </summary>
        public override void Rumble(float strength, float duration)
        {
            VibrationCooldown.Stop();
            VibrationCooldown.Duration = duration;
            VibrationCooldown.Start();
            if (IsEnabled())
            {
                GamePadHelper.SetVibration(Port, strength, strength);
            }
        }

        /// <summary>
        /// The halves call this. A running whole-pad rumble is cancelled first. Lx and Ly cache the
        /// levels last sent for the left and right sides, so setting one side keeps the other: left
        /// 0.6 then right 0.4 ends at (0.6, 0.4).
        /// </summary>
        private void Vibration(SideController.Side side, float strength)
        {
            if (VibrationCooldown.IsRunning)
            {
                if (IsEnabled())
                {
                    GamePadHelper.SetVibration(Port, 0f, 0f);
                }
                VibrationCooldown.Stop();
            }
            if (side == SideController.Side.Left)
            {
                if (IsEnabled())
                {
                    GamePadHelper.SetVibration(Port, strength, Ly);
                }
                Lx = strength;
            }
            else if (side == SideController.Side.Right)
            {
                if (IsEnabled())
                {
                    GamePadHelper.SetVibration(Port, Lx, strength);
                }
                Ly = strength;
            }
        }

        protected override void CreateSplit(out Controller out1, out Controller out2)
        {
            out1 = new SideController(SideController.Side.Left, this);
            out2 = new SideController(SideController.Side.Right, this);
        }

        public override void BindAction(ControllerState.Button buttons, bool unbind, Action onDone)
        {
            Inputs.Rebind(buttons, unbind, onDone);
        }

        public override void Poll()
        {
            Inputs?.Reset();
        }

        /// <summary>
        /// One hand of a split pad: it reads the owner's port through a one-hand mapper and drives
        /// one side's motor.
        /// </summary>
        public class SideController : Controller
        {
            public enum Side
            {
                Left,
                Right
            }

            private Side LookSide;

            public bool Flagged;

            private GamePadController Owner;

            private ButtonMapper Inputs;

            private Countdown VibrationCooldown = new Countdown(1f, Priority.Low, null, false);

            private Countdown HorizontalBuffer = new Countdown(0.2f, Priority.Low, null, false);

            private Countdown VerticalBuffer = new Countdown(0.2f, Priority.Low, null, false);

            public bool Active = true;

            private ControllerState Replayable = new ControllerState(ControllerState.Button.None, 0f, Vector2.Zero);

            public override bool CanSplit()
            {
                return true;
            }

            public override float GetPressure()
            {
                return Inputs.DeadZone;
            }

            public override void SetPressure(float value)
            {
                Inputs.DeadZone = value;
            }

            public override bool IsConnected()
            {
                return false;
            }

            public override bool IsSplit()
            {
                return true;
            }

            private int GetOwnerPort()
            {
                return Owner.Port;
            }

            public SideController(Side side, GamePadController control)
            {
                LookSide = side;
                Owner = control;
                // The mapper is built from the owner's layout type at construction, while glyph
                // lookups later use the owner's current type.
                Inputs = ButtonMapper.CreateForHand(control.gamePadType, side == Side.Left);
            }

            public override string Describe()
            {
                return "SideController_" + Owner.Port.ToString() + "_" + LookSide.ToString();
            }

            public override SpriteAnimation GetButtonBinding(ControllerState.Button button)
            {
                if (Inputs != null)
                {
                    return Inputs.GetGlyph(button, Owner.gamePadType);
                }
                return logger.FindNode("DEBUG");
            }

            public override ControllerState GetState()
            {
                if (!base.IsEnabled())
                {
                    return new ControllerState(ControllerState.Button.None, 0f, Vector2.Zero);
                }
                return Replayable;
            }

            public override object GetKey()
            {
                // Side tag sits above the port: port + ((1 + side) << 16). Port 0 left gives 65536,
                // right gives 2 << 16; never equal to a bare port, so halves and pads hash apart.
                return GetOwnerPort() + ((1 + (int)LookSide) << 16);
            }

            /// <summary>
            /// Halves share the owner's port as their id, although their keys differ.
            /// </summary>
            public override int GetId()
            {
                return GetOwnerPort();
            }

            /// <summary>
            /// Always false, so Update strips Join on every frame.
            /// </summary>
            public override bool IsUsable()
            {
                return false;
            }

            /// <summary>
            /// Strength is doubled before it reaches the owner; for example, 0.3 drives this side's
            /// motor at 0.6. This half's own countdown later sets that motor back to 0.
            /// </summary>
            public override void Rumble(float strength, float duration)
            {
                strength *= 2f;
                VibrationCooldown.Stop();
                VibrationCooldown.Duration = duration;
                VibrationCooldown.Start();
                Owner.Vibration(LookSide, strength);
            }

            protected override void Update(GameTime gameTime, InputState globlaInputs)
            {
                VibrationCooldown.Update(gameTime);
                if (VibrationCooldown.IsExpired)
                {
                    Owner.Vibration(LookSide, 0f);
                    VibrationCooldown.Stop();
                }
                // The cast reaches the owner's instance enabled flag instead of the static one
                // that GamePadController hides it with. A half follows its owner: it is disabled
                // with the owner, raising Disconnected, and re-enabled with it.
                if (!((Controller)Owner).IsEnabled() && base.IsEnabled())
                {
                    Disconnected?.Invoke(this);
                    base.SetEnabled(false);
                    return;
                }
                if (((Controller)Owner).IsEnabled() && !base.IsEnabled())
                {
                    base.SetEnabled(true);
                }
                else if (!base.IsEnabled())
                {
                    return;
                }
                if ((Replayable.GetPressedButtons() & (ControllerState.Button.GameLeft | ControllerState.Button.GameRight)) != 0)
                {
                    HorizontalBuffer.Stop();
                    HorizontalBuffer.Start();
                }
                if ((Replayable.GetPressedButtons() & (ControllerState.Button.GameUp | ControllerState.Button.GameDown)) != 0)
                {
                    VerticalBuffer.Stop();
                    VerticalBuffer.Start();
                }
                // The buffers are ticked here so they can expire.
                HorizontalBuffer.Update(gameTime);
                VerticalBuffer.Update(gameTime);
                float num = 0f;
                Vector2 vector = Vector2.Zero;
                Vector2 vector2 = Vector2.Zero;
                ControllerState.Button buttons = ControllerState.Button.None;
                GamePadState gamePadState = globlaInputs.GamePads()[GetOwnerPort()];
                Replayable.PacketNumber = gamePadState.PacketNumber;
                Inputs?.Poll(gamePadState, out buttons, out vector, out vector2);
                if (!IsUsable())
                {
                    buttons &= ~ControllerState.Button.Join;
                }
                // Both stick slots of the state get the first polled vector.
                Replayable.Update(buttons, num, vector, vector, gameTime, false);
                if (HorizontalBuffer.IsExpired)
                {
                    // Only game directions are injected here, not menu ones.
                    Replayable.SetPressedButtons(Replayable.GetPressedButtons() | Replayable.GetButtons() & (ControllerState.Button.GameLeft | ControllerState.Button.GameRight));
                    HorizontalBuffer.Stop();
                }
                if (VerticalBuffer.IsExpired)
                {
                    Replayable.SetPressedButtons(Replayable.GetPressedButtons() | Replayable.GetButtons() & (ControllerState.Button.GameUp | ControllerState.Button.GameDown));
                    VerticalBuffer.Stop();
                }
            }

            protected override void Reset()
            {
            }

            protected override void CreateSplit(out Controller out1, out Controller out2)
            {
                // Halves cannot be split further, so calling Split on one throws.
                throw new NotSupportedException();
            }

            public override List<SpriteAnimation> GetButtonBindings(ControllerState.Button button)
            {
                if (Inputs != null)
                {
                    return Inputs.GetGlyphs(button, Owner.gamePadType);
                }
                return new List<SpriteAnimation>();
            }

            public override void BindAction(ControllerState.Button buttons, bool unbind, Action onDone)
            {
                Inputs?.Rebind(buttons, unbind, onDone);
            }

            public override void Poll()
            {
                Inputs?.ResetForHand(LookSide == Side.Left);
            }
        }

        public enum Delta
        {
            Disconnected,
            Wired,
            Wireless,
            Reconnecting,
            Unplugged
        }
    }
}
