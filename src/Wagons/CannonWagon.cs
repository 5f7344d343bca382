/*
 * Runs a cannon wagon that turns loaded blocks into shots. TryLink accepts a wood or stone block
 * while the reload timer is idle. Attach, driven with the update context, builds a CannonShot:
 * wood flies at the train's first wagon, and stone is swapped for dynamite aimed at a random
 * worker. Attach also steps the state machine Ready → Aiming → Firing → Ready, turns the barrel
 * with Aim and launches the shot part-way through the shot timer. DrawNormal draws the barrel and
 * holder from the aim angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;

namespace Wagons
{
    public class CannonWagon : WagonBase, IAffected
    {
        private readonly Vector3 smokeOffset = new Vector3(-0.27f, 0.0f, 0.5f);

        /// <summary>
        /// Seconds before the wagon takes a new block after one is loaded.
        /// </summary>
        private const float ReloadDuration = 10f;
        /// <summary>
        /// Length of the Firing state; the shot leaves once less than 0.7 of it remains.
        /// </summary>
        private const float ShotDuration = 2f;
        /// <summary>
        /// Turn rate in radians per second for both yaw and pitch, about half a turn per second.
        /// </summary>
        private const float AimSpeed = 3.14f;
        private const float TwoPi = 6.2831855f;

        private Countdown reloadTimer = new Countdown(ReloadDuration, Priority.Low, null, false);
        private Countdown shotTimer = new Countdown(ShotDuration, Priority.Low, null, false);

        /// <summary>
        /// Workers on this wagon's train. The list is filled in Attach and gives the targets for
        /// stone shots.
        /// </summary>
        private List<Worker> workers = new List<Worker>();

        private Train train;

        private enum CannonWagonState
        {
            Ready,
            Aiming,
            Firing,
            Reloading
        }

        private CannonWagonState state;

        private Sender trainSender;
        private Sender reloadTimerSender;
        private Sender shotTimerSender;
        private Sender aimSender;
        private Sender stateSender;
        private Sender workersSender;
        private Sender shotSender;

        private ModelAsset cannonModel;
        private ModelAsset holderModel;

        private Vector3 aimTarget;
        private CannonShot shot;

        /// <summary>
        /// Y is the barrel pitch and Z the yaw, both in radians; the yaw starts at about -π/2.
        /// </summary>
        private Vector3 aim = new Vector3(0f, 0f, -1.5707f);

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(trainSender, reloadTimerSender, shotTimerSender, aimSender, stateSender, workersSender, shotSender,
                upgradeSync, slotSync, indexSync, burnSync, damageSync,
                PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion,
                updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public override ItemKind GetKind() => ItemKind.Cannon;

        public override void Initialize()
        {
            base.Initialize();

            workersSender = NetSerializers.CreateSender<Worker>(Priority.High,
                o => ((CannonWagon)o).workers,
                (o, value) => ((CannonWagon)o).workers = value,
                FindById);
            trainSender = NetSerializers.CreateSender<Train>(Priority.High,
                o => ((CannonWagon)o).train,
                (o, value) => ((CannonWagon)o).train = value,
                FindById);
            reloadTimerSender = reloadTimer.Sampler;
            shotTimerSender = shotTimer.Sampler;
            aimSender = NetSerializers.CreateSender(Priority.Medium,
                o => ((CannonWagon)o).aim,
                (o, value) => ((CannonWagon)o).aim = value,
                () => true);
            stateSender = LqFactory.Create<byte>(Priority.Medium,
                o => (byte)((CannonWagon)o).state,
                (o, value) => ((CannonWagon)o).state = (CannonWagonState)value);
            shotSender = NetSerializers.CreateSender<CannonShot>(Priority.Medium,
                o => ((CannonWagon)o).shot,
                (o, value) => ((CannonWagon)o).shot = value,
                FindById);
        }

        public CannonWagon() : this(null)
        {

        }

        public CannonWagon(Train train) : base("CannonWagon_Wagon", 2f, 0.75f, Switch.On)
        {
            this.train = train;

            cannonModel = GetPrimaryService().LoadModel("CannonWagon_Canon");
            holderModel = GetPrimaryService().LoadModel("CannonWagon_CanonHolder");
            MaxLevel = 0;
        }

        public override bool CanInteractWith(Worker worker, SceneObject item)
        {
            // && binds tighter than ||, so any base interaction is allowed, plus any MaterialBlock
            // while the reload timer is expired or not running.
            return base.CanInteractWith(worker, item) || (reloadTimer.IsExpired || !reloadTimer.IsRunning) && item is MaterialBlock;
        }

        public override void Attach(UpdateContext context)
        {
            base.Attach(context);

            // Timer state is applied before the IsExpired and remaining-fraction checks below.
            shotTimer.ApplyState(context);
            reloadTimer.ApplyState(context);

            MaterialBlock block;

            // The list is built only while empty, from units whose track lookup returns this
            // train; if none match, it is tried again on the next call.
            if (workers.Count == 0)
            {
                foreach (Worker worker in context.Input.GetUnits())
                {
                    if (context.Input.TrackLocator(worker.WorldPosition, worker) == train)
                    {
                        workers.Add(worker);
                    }
                }

                workersSender.Remove(this);
            }

            block = FindChild<MaterialBlock>();

            // While firing, the barrel keeps tracking the launch direction stored when aiming
            // finished.
            if (state == CannonWagonState.Firing)
            {
                Aim(aimTarget, (float) context.Time.ElapsedGameTime.TotalSeconds, false);
            }

            if (block != null)
            {
                // Wood becomes a shot at the train's first wagon, leading the target, with a
                // 3-second flight.
                if (block.GetKind() == MaterialBlock.MaterialKind.Wood)
                {
                    reloadTimer.Stop();
                    reloadTimer.Start();

                    shot = new CannonShot(block, train.GetWagonList()[0], true, 3f, false);
                }
                else
                {
                    // Idle living workers are preferred, then any living worker. With none at all,
                    // the block stays loaded and nothing further runs this call.
                    Worker[] candidates = workers.Where(x => !x.IsDead() && !x.stateMachine.IsActive()).ToArray();

                    if (candidates.Count() == 0)
                    {
                        candidates = workers.Where(x => !x.IsDead()).ToArray();

                        if (candidates.Count() == 0)
                        {
                            return;
                        }
                    }

                    PhysicsBody target = (PhysicsBody) GameContext.GetCurrent().GetScreenManager().PickRandom(candidates);

                    reloadTimer.Stop();
                    reloadTimer.Start();

                    Dynamite dynamite = new Dynamite(0);
                    AddChild(dynamite);
                    // The stone block is put to sleep and destroyed; the dynamite replaces it as the payload.
                    block.SetAwake(false);
                    block.Destroy(true);

                    // Dynamite flies for 2 seconds at the worker's current position, without
                    // leading.
                    shot = new CannonShot(dynamite, target, false, 2f, false);
                }

                // The CannonShot constructor has already reparented the payload to the shot; the
                // shot itself goes under the wagon and aiming starts.
                AddChild(shot);
                shotSender.Remove(this);

                state = CannonWagonState.Aiming;

                shot.Parent = this;
            }

            // Clearing shot makes the launch happen once while the timer runs out. This check
            // comes before the expiry test, so the shot still leaves if the timer has already
            // expired.
            if (state == CannonWagonState.Firing && shotTimer.GetRemainingFraction() < 0.7f && shot != null)
            {
                shot.Launch(context.Input);
                shot = null;

                stateSender.Remove(this);

                return;
            }

            if (state == CannonWagonState.Firing && shotTimer.IsExpired)
            {
                state = CannonWagonState.Ready;

                stateSender.Remove(this);
                return;
            }

            if (state == CannonWagonState.Aiming)
            {
                // Aim returns true only when yaw and pitch both match. The direction is recomputed
                // on every update, so a moving target keeps the wagon aiming.
                if (Aim(shot.ComputeLaunchVelocity(), (float) context.Time.ElapsedGameTime.TotalSeconds, false))
                {
                    aimTarget = shot.ComputeLaunchVelocity();
                    state = CannonWagonState.Firing;

                    shot.ReturnToWagon();

                    shotTimer.Start();

                    stateSender.Remove(this);
                    return;
                }
            }
            else if (state == CannonWagonState.Ready)
            {
                // In the idle pose, absolute mode ignores the wagon's own rotation, and (-1, 0, 0)
                // gives a yaw of about 0.
                Aim(new Vector3(-1, 0, 0), (float) context.Time.ElapsedGameTime.TotalSeconds, true);
            }
        }

        public override void UpdateVisuals(FrameContext frame)
        {
            base.UpdateVisuals(frame);

            cannonModel.Update(frame.Time);

            // The shoot animation runs at double speed and follows the shot timer; Idle is queued
            // only when the queue is empty.
            if (state == CannonWagonState.Firing)
            {
                cannonModel.Play(AnimationData.Type.CannonShoot);
                cannonModel.SetPlaying(true);
                cannonModel.SetSpeed(2f);
                cannonModel.SyncTo(shotTimer, true);
                return;
            }

            if (cannonModel.QueueCount() == 0)
            {
                cannonModel.Play(AnimationData.Type.Idle);
            }
        }

        public override void DrawNormal(FrameContext frame)
        {
            base.DrawNormal(frame);

            if (IsHidden())
                return;

            // The holder is turned by the yaw about Z, moved to its mount point, then placed by
            // the wagon's transform; the barrel applies its pitch about Y first, so it tilts at
            // the mount.
            Matrix rotationMatrix = Matrix.CreateRotationZ(aim.Z) *
                                    Matrix.CreateTranslation(new Vector3(0.375f, 0, 0.975f)) * TransformMatrix;

            Matrix finalRotation = Matrix.CreateRotationY(aim.Y) * rotationMatrix;
            Permissions flags = Permissions.Combo12;

            if (HasPendingOverride) flags |= Permissions.Option1;

            cannonModel.Draw(finalRotation, frame.Input2, flags);

            holderModel.Draw(rotationMatrix, frame.Input2, flags);
        }

        public override bool TryLink(SceneObject item, bool dryRun)
        {
            // Only one block can be held at a time.
            if (FindChild<MaterialBlock>() != null)
                return false;

            if (reloadTimer.IsExpired || !reloadTimer.IsRunning)
            {
                if (item is MaterialBlock block && block.GetKind() == MaterialBlock.MaterialKind.Wood)
                {
                    if (!dryRun)
                    {
                        item.Parent = this;
                    }

                    return true;
                }
            }

            if (reloadTimer.IsExpired || !reloadTimer.IsRunning)
            {
                // Stone is refused when no living worker exists, because Attach needs one as the
                // dynamite's target.
                if (item is MaterialBlock block && block.GetKind() == MaterialBlock.MaterialKind.Stone)
                {
                    Worker[] candidates = workers.Where(x => !x.IsDead()).ToArray();
                    if (candidates.Count() == 0)
                    {
                        return false;
                    }

                    GameContext.GetCurrent().GetScreenManager().PickRandom(candidates);

                    if (!dryRun)
                    {
                        item.Parent = this;
                    }

                    return true;
                }
            }

            return false;
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Turns aim toward a direction by at most AimSpeed * seconds per call, yaw first. Pitch
        /// moves only after the yaw has snapped into place, and true is returned when both match.
        /// Non-absolute mode subtracts the wagon's Velocity().Z so the yaw is relative to the
        /// wagon.
        /// </summary>
        private bool Aim(Vector3 direction, float seconds, bool absolute = false)
        {
            direction.Normalize();

            // Example: direction (0, 1, 0) in absolute mode gives -0 - 1.5707 = -1.5707, which the
            // next line wraps to about 4.712.
            float yaw = -(float) Math.Atan2(direction.X, direction.Y) - 1.5707f - (absolute ? 0f : Velocity().Z);
            yaw = (TwoPi + yaw) % TwoPi;

            float difference = Math.Abs(yaw - aim.Z);
            float sign = yaw > aim.Z ? 1 : -1;

            // The long way round is replaced by the shorter arc with the sign flipped. Example:
            // yaw 6.0 and aim.Z 0.2 differ by 5.8, so the arc becomes 2π - 6.0 + 0.2 ≈ 0.483,
            // turning downward.
            if (difference > Math.PI)
            {
                difference = (float) (2 * Math.PI - Math.Max(yaw, aim.Z) + Math.Min(yaw, aim.Z));
                sign *= -1f;
            }

            // At 60 updates per second, a step is about 3.14 / 60 ≈ 0.052 rad.
            float step = AimSpeed * seconds;
            difference = Math.Min(step, difference);

            aimSender.Remove(this);

            if (difference < step)
            {
                aim.Z = yaw;

                float pitch = (float) Math.Asin(direction.Z);

                if (Math.Abs(pitch - aim.Y) < step)
                {
                    aim.Y = pitch;
                    return true;
                }

                aim.Y += pitch > aim.Y ? step : -step;
                return false;
            }

            aim.Z += sign * difference;
            return false;
        }
    }
}
