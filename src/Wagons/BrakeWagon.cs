/*
 * A wagon that builds up brake charges one call at a time and, once full, slows the train for a
 * cooldown period. TryRelease adds one charge per accepted call up to a fixed threshold.
 * UpdateVisuals opens the door once the threshold is reached, and only after the door has fully
 * opened does a further TryRelease call ApplyBrake. While the brake timer runs, Attach holds the
 * train's speed offset at 0.45 or higher. When the timer expires, the offset is cleared only if no
 * other BrakeWagon in the train is still braking. Each level limits how many brakes can be used,
 * and the charges and brake count are synchronized through the senders built in Initialize.
 */
using System.Collections.Generic;
using Callbacks;
using Contracts;
using Effects;
using Gameplay;
using Interop2;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;

namespace Wagons
{
    public class BrakeWagon : WagonBase, IEventHandler
    {
        public override void Serialize(ref LqBuffer q)
        {
            // Pushes the three senders specific to this class first, followed by the same upgrade,
            // motion and notifier entries that CollectorWagon pushes.
            q.PushAll(this.levelSync, this.releaseSync, this.countSync, this.upgradeSync, this.slotSync, this.indexSync, this.burnSync, this.damageSync, this.PositionXMotion, this.PositionYMotion, this.VelocityXMotion, this.VelocityYMotion, this.StateMotion, this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, this.Slot);
        }

        private int ChargesForLevel(int q)
        {
            // Returns 6 whatever level is passed, so the charge threshold is 6 at every level.
            return 6;
        }

        private int MaxCharges()
        {
            return this.ChargesForLevel(GetLevel());
        }

        /// <summary>
        /// Returns the number of charges still needed before the wagon is full, for example 6 - 4 =
        /// 2.
        /// </summary>
        public int RemainingBrake()
        {
            return this.MaxCharges() - this.charges;
        }

        private int ChargeThreshold()
        {
            return this.MaxCharges();
        }

        private float CooldownDuration()
        {
            // Uses the boosted level, whereas the description text and stats are computed from the
            // plain level.
            return this.CooldownForLevel(GetBoostedLevel());
        }

        private float CooldownForLevel(int q)
        {
            // Cooldown grows linearly with level: 7 s at level 0, 10 s at level 1 and 13 s at
            // level 2.
            return 7f + 3f * q;
        }

        private bool CanBrake()
        {
            return this.brakeCount < this.MaxBrakes();
        }

        private int BrakesForLevel(int q)
        {
            // Levels 0 and 1 allow one brake. Every level from 2 upward allows two.
            if (q <= 1)
            {
                return 1;
            }
            return 2;
        }

        private int MaxBrakes()
        {
            return this.BrakesForLevel(GetLevel());
        }

        private Vector3 LabelOffset()
        {
            // Selects the label height per level. Any level above 2 falls back to the level 0
            // offset.
            if (GetLevel() == 0)
            {
                return this.labelOffset1;
            }
            if (GetLevel() == 1)
            {
                return this.labelOffset2;
            }
            if (GetLevel() == 2)
            {
                return this.labelOffset3;
            }
            return this.labelOffset1;
        }

        public override ItemKind GetKind()
        {
            return ItemKind.Brake;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The sender reads and writes the charges field directly.
            this.levelSync = LqFactory.Create<int>(Priority.High, (Context q) => (q as BrakeWagon).charges, (Context q, int r) => (q as BrakeWagon).charges = r);
            // The release sender is the brake timer's sampler, so the cooldown state is carried
            // along with the charges and count.
            this.releaseSync = this.brakeTimer.Sampler;
            this.countSync = LqFactory.Create<int>(Priority.High, (Context q) => (q as BrakeWagon).brakeCount, (Context q, int r) => (q as BrakeWagon).brakeCount = r);
        }

        public BrakeWagon()
            : base("BrakeWagon_1", 1.6f, 0.75f, Switch.On)
        {
            this.doorTimer = new Countdown(1f, Priority.Low, null, false);
            this.closeTimer = new Countdown(1f, Priority.Low, null, false);
            this.brakeTimer = new Countdown(1f, Priority.Low, null, false);
            this.idleTimer = new Countdown(5f, Priority.Low, null, false);
            this.barOffset = new Vector3(-0.5375f, 0f, 0.7f);
            this.labelOffset1 = new Vector3(0.04f, 0f, 1.125f);
            this.labelOffset2 = new Vector3(0.04f, 0f, 1.175f);
            this.labelOffset3 = new Vector3(0.04f, 0f, 1.225f);
            this.labelAnchor = new Vector3(0f, 0f, 1.075f);
            this.barMesh = this.GetPrimaryService().CreateAsset("BrakeWagonBar_1", AnimationData.Type.Idle);
            // The close timer is started with zero duration during construction.
            this.closeTimer.Restart(0f);
        }

        private Countdown doorTimer;

        private Countdown closeTimer;

        private Countdown brakeTimer;

        private Countdown idleTimer;

        private Vector3 barOffset;

        private readonly Vector3 labelOffset1;

        private readonly Vector3 labelOffset2;

        private readonly Vector3 labelOffset3;

        private int charges;

        private const float DoorOpenTime = 1f;

        private const float DoorCloseTime = 1f;

        protected Sender levelSync;

        protected Sender releaseSync;

        protected Sender countSync;

        private MeshNode barMesh;

        private Matrix upperBarMatrix;

        private Matrix lowerBarMatrix;

        private int brakeCount;

        public FadeTransition DashMarker;

        protected override void AttachSprite()
        {
            base.AttachSprite();
            this.DashMarker = LabelFactory.CreateEmojiLabel("Dash");
            this.DashMarker.BaseOffset = new Vector3(0f, 0f, 1.6f);
            (this as SceneNode).Attach(this.DashMarker);
        }

        protected override void RefreshLevelVisuals()
        {
            base.RefreshLevelVisuals();
            // Maps the level to a model index clamped to the range 1 to 3, so level 0 loads
            // BrakeWagon_1 and level 5 loads BrakeWagon_3. The bar mesh and offsets are then
            // replaced to match that index.
            int num = GetLevel() + 1;
            if (num >= 3)
            {
                num = 3;
            }
            if (num <= 1)
            {
                num = 1;
            }
            this.renderState = this.GetPrimaryService().LoadModel("BrakeWagon_" + num);
            this.barMesh = this.GetPrimaryService().CreateAsset("BrakeWagonBar_" + num, AnimationData.Type.Idle);
            switch (num)
            {
                case 1:
                    this.barOffset = new Vector3(-0.5375f, 0f, 0.7f);
                    this.labelAnchor = new Vector3(0f, 0f, 1.075f);
                    break;
                case 2:
                    this.barOffset = new Vector3(-0.4625f, 0f, 0.7f);
                    this.labelAnchor = new Vector3(0f, 0f, 1.125f);
                    break;
                case 3:
                    this.barOffset = new Vector3(-0.4625f, 0f, 0.7f);
                    this.labelAnchor = new Vector3(0f, 0f, 1.175f);
                    break;
            }
        }

        private float BarScale()
        {
            // Once every brake for the level has been used, the bar collapses to zero width.
            if (!CanBrake())
            {
                return 0f;
            }
            // The bar width runs from 0.1 to 1.0 as charges fill up: 0 charges give 0.1, 3 give
            // 0.55 and 6 give 1.0.
            return (float)this.charges / (float)this.MaxCharges() * 0.9f + 0.1f;
        }

        public override bool TryRelease(bool q, bool r, Worker s)
        {
            // Predicts whether this call would succeed. It can either add a charge (not on
            // cooldown, brakes left, r false, below the threshold) or fire the brake (at the
            // threshold with the door timer expired).
            bool flag = (!this.brakeTimer.IsRunning && CanBrake() && !r && this.charges < ChargeThreshold()) || (this.charges >= ChargeThreshold() && this.doorTimer.IsExpired);
            // When q is false and success is predicted, the dash label is removed and the sound
            // plays on every instance, not only the local authority.
            if (!q && flag)
            {
                if (this.DashMarker != null)
                {
                    this.DashMarker.RequestClose();
                    this.DashMarker = null;
                }
                base.PlaySound("sfx_wagon_brake_dash", null);
            }
            // When q is true, or on an instance without local authority, only the prediction is
            // returned and no state changes.
            if (!IsLocalAuthority || q)
            {
                return flag;
            }
            if (IsLocalAuthority)
            {
                // The authority path first rejects any call while on cooldown or out of brakes.
                // Neither charging nor firing can happen then.
                if (!CanBrake() || this.brakeTimer.IsRunning)
                {
                    return false;
                }
                if (!r && this.charges < ChargeThreshold())
                {
                    // Each accepted call adds exactly one charge, so six calls reach the
                    // threshold. A seventh call then fires the brake once the door has opened.
                    this.charges++;
                    this.levelSync.Remove(this);
                    return true;
                }
                if (this.charges >= ChargeThreshold() && this.doorTimer.IsExpired)
                {
                    ApplyBrake();
                    return true;
                }
            }
            return false;
        }

        public void ApplyBrake()
        {
            if (!IsLocalAuthority)
            {
                return;
            }
            // Checks the threshold and brake limit again, so a direct call that does not come
            // through TryRelease cannot fire early.
            if (this.charges >= ChargeThreshold() && CanBrake())
            {
                // Starts the cooldown at the boosted-level duration, then empties the charges and
                // uses up one brake, marking both synced values after each change.
                this.brakeTimer.Restart(CooldownDuration());
                this.charges = 0;
                this.levelSync.Remove(this);
                this.brakeCount++;
                this.countSync.Remove(this);
            }
        }

        public override void Attach(UpdateContext q)
        {
            // While replays are enabled the method returns before the base Attach, so no timers
            // advance.
            if (GameContext.EnableReplays)
            {
                return;
            }
            base.Attach(q);
            // Inside the zoom area, charges and used brakes reset to zero and the train's speed
            // offset is cleared. The sync calls are made only when a value actually changes.
            if (IsInZoomArea)
            {
                if (this.charges != 0)
                {
                    this.charges = 0;
                    this.levelSync.Remove(this);
                }
                // Unlike the later branches, this call does not check GetTrain() for null.
                GetTrain().SetSpeedOffset(0f);
                if (this.brakeCount != 0)
                {
                    this.brakeCount = 0;
                    this.countSync.Remove(this);
                }
                return;
            }
            if (!IsBlocked() && !IsInZoomArea)
            {
                // The idle timer is advanced and restarted whenever it stops. Nothing else in this
                // class reads it.
                this.idleTimer.ApplyState(q);
                if (!this.idleTimer.IsRunning)
                {
                    this.idleTimer.Start();
                }
            }
            if (this.brakeTimer.IsRunning)
            {
                this.brakeTimer.ApplyState(q);
                if (!IsBlocked() && this.brakeTimer.IsRunning && GetTrain() != null)
                {
                    // Raises the offset to at least 0.45 without lowering a larger value that is
                    // already set.
                    this.GetTrain().SetSpeedOffset(System.Math.Max(0.45f, this.GetTrain().GetSpeedOffset()));
                }
                if (this.brakeTimer.IsExpired)
                {
                    // This timer is stopped before the scan, so the scan looks only at other
                    // BrakeWagons that are still braking.
                    this.brakeTimer.Stop();
                    if (GetTrain() != null)
                    {
                        bool flag = false;
                        foreach (WagonBase pl in this.GetTrain().GetWagonList())
                        {
                            BrakeWagon qe = pl as BrakeWagon;
                            if (qe != null && qe.brakeTimer?.IsRunning == true)
                            {
                                flag = true;
                            }
                        }
                        // The offset is cleared only when no BrakeWagon in the train is still
                        // braking. Otherwise it stays in place for the brakes still running.
                        if (!flag)
                        {
                            this.GetTrain().SetSpeedOffset(0f);
                            return;
                        }
                    }
                }
                return;
            }
        }

        public override void Draw(Matrix q, Matrix r, FrameContext s, Permissions u)
        {
            base.Draw(q, r, s, u);
            // Both bars use the same width and offset. The lower bar is mirrored by a -1 Y scale.
            this.upperBarMatrix = Matrix.CreateScale(new Vector3(this.BarScale(), 1f, 1f));
            this.upperBarMatrix.Translation = this.barOffset;
            this.lowerBarMatrix = Matrix.CreateScale(new Vector3(this.BarScale(), -1f, 1f));
            this.lowerBarMatrix.Translation = this.barOffset;
            this.barMesh.Draw(this.upperBarMatrix * r, s.Input2, Permissions.None);
            this.barMesh.Draw(this.lowerBarMatrix * r, s.Input2, Permissions.None);
        }

        public override void ResetState()
        {
            // Resets only the brakes used. Charges and the cooldown timer keep their values.
            this.brakeCount = 0;
            this.countSync.Remove(this);
        }

        public override string FormatDescription(string q)
        {
            // Shows the gain from the previous level to the current one. At level 2 the cooldown
            // gain is 13 - 10 = 3, giving "3s", and the brake gain is 2 - 1 = 1. At level 1 the
            // gain is "3s" and 0.
            float num = this.CooldownForLevel(GetLevel() - 1);
            int num2 = (int)(this.CooldownForLevel(GetLevel()) - num);
            int num3 = this.BrakesForLevel(GetLevel() - 1);
            int num4 = this.BrakesForLevel(GetLevel()) - num3;
            return string.Format(q, num2 + "s", num4);
        }

        public override List<Pair<string, string>> GetStats()
        {
            List<Pair<string, string>> list = new List<Pair<string, string>>();
            list.Add(PairFactory.Create<string, string>("Emoji/Dash", null));
            // Lists the level 0 values alongside the gain at the current level. At level 2 that is
            // cooldown 7 "+6" and brakes 1 "+1".
            float baseCooldown = this.CooldownForLevel(0);
            float cooldownBonus = this.CooldownForLevel(this.GetLevel()) - baseCooldown;
            list.Add(PairFactory.Create<string, string>(baseCooldown.ToString(), "+" + cooldownBonus));
            int baseBrakes = this.BrakesForLevel(0);
            int brakeBonus = this.BrakesForLevel(this.GetLevel()) - baseBrakes;
            list.Add(PairFactory.Create<string, string>(baseBrakes.ToString(), "+" + brakeBonus));
            return list;
        }

        public void HandleEvent(FrameContext q)
        {
            // Draws nothing while a parent link is set.
            if (this.HasParentLink)
            {
                return;
            }
            if (!IsHidden() && (int)this.renderState.GetAnimationType() == 0)
            {
                // Writes the number of brakes left, as a whole number, at the per-level label
                // offset. For example, 2 allowed minus 1 used shows "1".
                q.Input2.Batcher.DrawString3D(string.Format("{0:0}", MaxBrakes() - this.brakeCount), this.WorldPosition + this.LabelOffset(), GetPrimaryService().Font(), 0.0026f, Microsoft.Xna.Framework.Color.White, Contracts.Axis.Option1);
            }
        }

        public override void UpdateVisuals(FrameContext q)
        {
            base.UpdateVisuals(q);
            // The brake loop sound plays whenever the train's speed offset is positive, regardless
            // of which BrakeWagon caused it. Every instance shares the "wagonBrake" handle.
            if (GetTrain() != null && GetTrain().GetSpeedOffset() > 0f)
            {
                GetTertiaryService().PlaySoundByName("sfx_wagon_brake_loop", WorldPosition, GetLayer(), "wagonBrake");
            }
            else
            {
                this.GetTertiaryService().GetSoundHandle("wagonBrake")?.Stop(false);
            }
            // Closing branch: runs while braking, or while the door timer is running inside the
            // zoom area.
            if (this.brakeTimer.IsRunning || (IsInZoomArea && this.doorTimer.IsRunning))
            {
                // The close timer is restarted only when it is not already running, so the trigger
                // sound plays once per closing sequence.
                if (!this.closeTimer.IsRunning)
                {
                    this.closeTimer.Restart(1f);
                    if (this.brakeTimer.IsRunning)
                    {
                        base.PlaySound("sfx_wagon_brake_trigger", null);
                    }
                }
                this.closeTimer.ApplyState(q);
                this.renderState.Play(AnimationData.Type.Deactivate);
                // The close timer drives the Deactivate animation's playback.
                this.renderState.SyncTo(this.closeTimer, true);
                if (this.closeTimer.IsExpired)
                {
                    this.renderState.Play(AnimationData.Type.Idle);
                    // Stopping the door timer once the door has closed means the next full charge
                    // opens the door again from the start.
                    this.doorTimer.Stop();
                    return;
                }
            }
            else if (CanBrake() && this.charges >= ChargeThreshold())
            {
                // Opening branch: taken when the wagon is full and has brakes left. TryRelease
                // fires the brake only after this timer has expired.
                if (!this.doorTimer.IsRunning)
                {
                    base.PlaySound("sfx_wagon_brake_door_open", null);
                    this.doorTimer.Restart(1f);
                }
                this.doorTimer.ApplyState(q);
                this.renderState.Play(AnimationData.Type.Activate);
                this.renderState.SyncTo(this.doorTimer, true);
                if (this.doorTimer.IsExpired)
                {
                    this.renderState.Play(AnimationData.Type.ActiveBrakeWagon);
                    // Stopping the close timer here means the next brake will restart it and play
                    // the trigger sound.
                    this.closeTimer.Stop();
                    return;
                }
            }
            else
            {
                // Shows the idle animation whenever the wagon is neither braking nor full.
                this.renderState.Play(AnimationData.Type.Idle);
            }
        }
    }
}
