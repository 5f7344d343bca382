/*
 * Base for input devices. A subclass supplies the live ControllerState and its Update, while this
 * class gates reads behind a frame delay, tracks enablement and links a device to the two halves
 * it can be split into. Tick is the per-frame entry point: it either counts the delay down or
 * calls the subclass Update, and the query methods then read the state that Update filled. Split
 * and Unsplit maintain the parent, left and right links that GetSplitPartner walks. Equality and
 * hashing go through GetKey, so two instances with equal keys count as the same device.
 */
using Contracts;
using Microsoft.Xna.Framework;
using Protocols;
using System;
using System.Collections.Generic;

namespace Callbacks
{
    public abstract class Controller
    {
        private bool isEnabled;

        private Controller left;

        private Controller right;

        private Controller parent;

        private int delay;

        /// <summary>
        /// Split sets this on the parent and Unsplit clears it. It differs from the abstract
        /// IsSplit, which a subclass uses to report that it is itself one half.
        /// </summary>
        private bool isSplitted;

        /// <summary>
        /// The constructor subscribes Disable to this event, so raising it turns off the controller
        /// passed in.
        /// </summary>
        public ControllerHandler Disconnected;

        public abstract bool IsSplit();

        public abstract void BindAction(ControllerState.Button buttons, bool unbind, Action onDone);

        public abstract bool CanSplit();

        public abstract object GetKey();

        public abstract int GetId();

        protected abstract void Update(GameTime gameTime, InputState globlaInputs);

        protected abstract void Reset();

        public abstract ControllerState GetState();

        public abstract string Describe();

        public abstract void Rumble(float strength, float duration);

        public abstract SpriteAnimation GetButtonBinding(ControllerState.Button button);

        public abstract List<SpriteAnimation> GetButtonBindings(ControllerState.Button button);

        public abstract void Poll();

        public abstract bool IsConnected();

        protected abstract void CreateSplit(out Controller out1, out Controller out2);

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void SetEnabled(bool value)
        {
            isEnabled = value;
        }

        public Controller GetLeft()
        {
            return left;
        }

        private void SetLeft(Controller value)
        {
            left = value;
        }

        public Controller GetRight()
        {
            return right;
        }

        private void SetRight(Controller value)
        {
            right = value;
        }

        public Controller GetParent()
        {
            return parent;
        }

        private void SetParent(Controller value)
        {
            parent = value;
        }

        /// <summary>
        /// Only a half (IsSplit true) that has a parent has a partner. The result is whichever of
        /// the parent's two children is not this one.
        /// </summary>
        public Controller GetSplitPartner()
        {
            if (!IsSplit() || GetParent() == null)
            {
                return null;
            }
            if (GetParent().GetLeft() != this)
            {
                return GetParent().GetLeft();
            }
            return GetParent().GetRight();
        }

        /// <summary>
        /// Besides setting the frame count, this pushes an all-clear update into the state so no
        /// button stays held or edged while frozen. Update is not called during the delay, so the
        /// state stays cleared until the delay ends.
        /// </summary>
        public void StartDelay(int frozenFor)
        {
            SetDelay(frozenFor);
            GetState().Update(ControllerState.Button.None, 0f, Vector2.Zero, Vector2.Zero, new GameTime(), false);
        }

        public int GetDelay()
        {
            return delay;
        }

        public void SetDelay(int value)
        {
            delay = value;
        }

        public bool IsSplitted()
        {
            return isSplitted;
        }

        private void SetIsSplitted(bool value)
        {
            isSplitted = value;
        }

        /// <summary>
        /// This is a field initializer, so a current GameContext must exist whenever any controller
        /// is constructed.
        /// </summary>
        protected IGameHost logger = GameContext.GetCurrent().GetScreenManager();

        public Controller()
        {
            SetEnabled(true);
            // Because of this hook, a Disconnected raise from anywhere turns this instance off.
            Disconnected += Disable;
        }

        public void Restart()
        {
            Reset();
            Disable(this);
        }

        private static void Disable(Controller controller)
        {
            controller.SetEnabled(false);
        }

        public virtual float GetPressure()
        {
            return -1f;
        }

        public virtual void SetPressure(float value)
        {
        }

        public override int GetHashCode()
        {
            return GetKey().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Controller && ((Controller)obj).GetKey().Equals(GetKey());
        }

        /// <summary>
        /// The delay is counted in calls. After StartDelay(3), three Ticks only decrement it to 0
        /// and the fourth runs Update.
        /// </summary>
        public void Tick(GameTime gameTime, InputState globlaInputs)
        {
            if (GetDelay() > 0)
            {
                int currentDelay = GetDelay();
                SetDelay(currentDelay - 1);
                return;
            }
            Update(gameTime, globlaInputs);
        }

        public virtual bool IsUsable()
        {
            // A parent that has been split is unusable; its halves carry the input instead.
            return !ControllerManager.IsTouched(this) && !IsSplitted() && IsEnabled();
        }

        public bool IsHeld(ControllerState.Button button)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            return GetState().IsDown(button);
        }

        public bool WasPressed(ControllerState.Button button)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            // This fires on the first query while held and then repeats through the state's single
            // repeat countdown.
            return GetState().TapPressed(button);
        }

        public bool IsReleased(ControllerState.Button button)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            return GetState().IsUp(button);
        }

        /// <summary>
        /// Reports whether every bit of button got a fresh press edge in the last Update. Passing
        /// erase removes those bits so later callers this frame see false. This query does not
        /// check the delay.
        /// </summary>
        public bool ConsumeHeld(ControllerState.Button button, bool erase = false)
        {
            return GetState().TakePressed(button, erase);
        }

        /// <summary>
        /// Returns true once per completed hold interval while the button stays down, restarting
        /// the interval each time it fires.
        /// </summary>
        public bool WasTapped(ControllerState.Button button)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            return GetState().ConsumeHold(button);
        }

        /// <summary>
        /// Returns true on every query once the button has been held past the hold interval, until
        /// the button is released or an Update passes with no query.
        /// </summary>
        public bool IsLongPressed(ControllerState.Button button)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            return GetState().TryHold(button);
        }

        /// <summary>
        /// This reads a release edge from the last Update, not a press. Passing erase clears those
        /// bits for later callers.
        /// </summary>
        public bool ConsumePress(ControllerState.Button button, bool erase = false)
        {
            if (GetDelay() > 0)
            {
                return false;
            }
            return GetState().TakeReleased(button, erase);
        }

        /// <summary>
        /// The subclass builds the halves first, then both links are set, so each half's GetParent
        /// and GetSplitPartner work as soon as this returns.
        /// </summary>
        public void Split(out Controller out1, out Controller out2)
        {
            CreateSplit(out out1, out out2);
            SetRight(out2);
            GetRight().SetParent(this);
            SetLeft(out1);
            GetLeft().SetParent(this);
            SetIsSplitted(true);
        }

        /// <summary>
        /// Throws unless both halves exist. It detaches the halves but neither disables nor resets
        /// them.
        /// </summary>
        public virtual void Unsplit()
        {
            if (GetLeft() == null || GetRight() == null)
            {
                throw new Exception("Controller has to be splitted first");
            }
            GetLeft().SetParent(null);
            GetRight().SetParent(null);
            SetLeft(null);
            SetRight(null);
            SetIsSplitted(false);
        }

        public bool IsMoving(float absoluteThreshold = 0.1f)
        {
            return GetState().IsMoving(absoluteThreshold);
        }

        public delegate void ControllerHandler(Controller controller);
    }
}
