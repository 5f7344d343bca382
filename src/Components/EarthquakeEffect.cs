/*
 * Runs an earthquake as a timed cycle of camera shake, camera rotation and settling, with
 * leaf-style particles spawned across the view. The constructor picks a target angle on the local
 * authority and starts the first shake. PreUpdate drives four countdowns from shake to rotation to
 * settle, eases the camera angle toward the target and updates the emitter, and Process draws the
 * emitter. The target angle travels through rotationChannel, so other peers take the authority's
 * pick. With the motion-sickness setting on, the camera angle is left alone while shake, sounds
 * and particles still run.
 */
using System;
using Microsoft.Xna.Framework;
using Contracts;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Interop2;
using Layout;
using Profiles;
using Entities;
using Discord;
using Screens;
namespace Components
{
    public class EarthquakeEffect : ActorBase, IEntityResizer, IAnimatable, IUpdatable
    {
        /// <summary>
        /// Replicated float channel for targetAngle; created in Initialize and written by Serialize
        /// before the slot.
        /// </summary>
        private Sender rotationChannel;
        private Contracts.ParticleEmitter emitter;
        /// <summary>
        /// Angle the current rotation eases toward; set to 0 after each rotation, so the next
        /// rotation returns the camera to level.
        /// </summary>
        private float targetAngle;
        private float currentAngle;
        /// <summary>
        /// Angle a rotation starts from; taken from the camera at construction, while zoomed, and
        /// at the end of each rotation.
        /// </summary>
        private float startAngle;
        /// <summary>
        /// False when EnableMotionSicknessMode is on; then no code here sets the camera angle.
        /// </summary>
        private bool rotationAllowed;
        private Loader random;
        private bool isRotating;
        /// <summary>
        /// Set by the first EndSettle, so cycleTimer is started only that one time.
        /// </summary>
        private bool hasStarted;
        /// <summary>
        /// Started only by the first EndSettle; when it expires StartShake runs again and stops it.
        /// </summary>
        private Protocols.Countdown cycleTimer = new Protocols.Countdown(16f, Priority.Low, (Action)null, false);
        /// <summary>
        /// The 1 second over which the camera eases from startAngle to targetAngle.
        /// </summary>
        private Protocols.Countdown rotateTimer = new Protocols.Countdown(1f, Priority.Low, (Action)null, false);
        /// <summary>
        /// The 2.5-second shake that comes before each rotation.
        /// </summary>
        private Protocols.Countdown shakeTimer = new Protocols.Countdown(2.5f, Priority.Low, (Action)null, false);
        private Protocols.Countdown settleTimer = new Protocols.Countdown(1f, Priority.Low, (Action)null, false);
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(this.rotationChannel, (Sender)((object)Slot));
        }
        public override Choice GetLayer()
        {
            return Choice.Option4;
        }
        public bool IsRotating()
        {
            return this.isRotating;
        }
        private void SetIsRotating(bool value)
        {
            this.isRotating = value;
        }
        public override void Initialize()
        {
            base.Initialize();
            // The getter and setter act on the instance passed as context, so a received value
            // overwrites that instance's targetAngle.
            this.rotationChannel = LqFactory.Create<float>(Priority.High, (ValueFactory<float>)(context =>
            {
                return ((EarthquakeEffect)context).targetAngle;
            }), (ItemHandler<float>)((context, value) =>
            {
                ((EarthquakeEffect)context).targetAngle = value;
                Console.WriteLine("Earthquake target:" + (object)value);
            }));
        }
        public EarthquakeEffect(SaveCode saveCode, int index, bool mild)
        {
            this.rotationAllowed = !GameContext.GetCurrent().GetSettings().GetBool("EnableMotionSicknessMode", false);
            // With a save code the random source is taken from it for this object and index;
            // otherwise a new Loader is used.
            if (saveCode != null)
                this.random = saveCode.ForObject((object)this, index);
            else
                this.random = new Loader();
            // If there is no view manager, startAngle stays 0.
            if (GameContext.GetCurrent().GetViewManager() != null)
                this.startAngle = GameContext.GetCurrent().GetViewManager().Camera.GetAngle();
            this.emitter = new Contracts.ParticleEmitter((Loader)null, 0.2f);
            // Scale.Y starts at 0 and is filled in PreUpdate from the terrain height once a frame
            // is available.
            this.emitter.Scale = new Vector3(40f, 0.0f, 1f);
            this.emitter.SetMode(Contracts.ParticleEmitter.EmitterMode.Leaves);
            // Ground contact: a particle below its tile's total height and still moving down is
            // clamped to that height, and its velocity is reversed at 5 percent for a small
            // bounce.
            this.emitter.fadeAction = (Action<UpdateContext, Loader, Contracts.Particle>)((context, rng, particle) =>
            {
                GridPoint2 tile = TrackMap.ToTile(particle.position);
                float height = context.Input.GetTileAt(tile).GetTotalHeight();
                if ((double)particle.position.Z >= (double)height || (double)particle.velocity.Z >= 0.0)
                    return;
                particle.velocity *= -0.05f;
                particle.position.Z = height;
            });
            // Spawn filter: particles over a BlockObject tile are refused; others take the tile's
            // tint and start at the tile's height.
            this.emitter.acceptFunc = (Func<UpdateContext, Loader, Contracts.Particle, bool>)((context, rng, particle) =>
            {
                GridPoint2 tile = TrackMap.ToTile(particle.position);
                WorldObject worldObject = context.Input.GetTileAt(tile);
                if (worldObject is BlockObject)
                    return false;
                particle.Tint = worldObject.GetTint().ToVector4();
                particle.position.Z = worldObject.GetTotalHeight();
                return true;
            });
            if (IsLocalAuthority)
            {
                // One time in five (NextIntBelow(5) == 0) the target is pi, a half turn; otherwise
                // it is a small tilt whose sign is flipped half the time.
                if (this.random.NextIntBelow(5) == 0)
                    this.targetAngle = 3.1415927f;
                else if (mild)
                {
                    // Mild tilt runs from pi/64 to pi/32 as NextDouble goes from 0 toward 1; at
                    // 0.5 it is pi*3/128, about 0.074 radians.
                    this.targetAngle = 3.1415927f * (1f / 64f + (float)this.random.NextDouble() * 1f / 64f);
                    if (this.random.NextIntBelow(2) == 0)
                        this.targetAngle *= -1f;
                }
                else
                {
                    // Strong tilt runs from pi/16 (9/144 pi) up to pi/9 (16/144 pi); at 0.5 it is
                    // pi*12.5/144, about 0.273 radians.
                    this.targetAngle = 3.1415927f * (0.0625f + (float)this.random.NextDouble() * 7f / 144f);
                    if (this.random.NextIntBelow(2) == 0)
                        this.targetAngle *= -1f;
                }
            }
            // Lasts a fifth of the default duration, at half the usual maximum intensity.
            this.SetDuration(0.2f * this.defaultDuration);
            this.maxIntensity *= 0.5f;
            this.StartShake();
        }
        public override void Update(float progress)
        {
            base.Update(progress);
        }
        /// <summary>
        /// Plays the shake sound, sets the emitter to 20 particles, shakes the camera for 2.5
        /// seconds and starts shakeTimer; it also stops cycleTimer, so the cycle cannot fire again
        /// during the shake.
        /// </summary>
        private void StartShake()
        {
            GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_earthquake_shake", new Vector3?(), Kind.Option4, (string)null);
            this.emitter.capacity = 20;
            this.emitter.Restart();
            GameContext.GetCurrent().GetViewManager()?.Camera.Shake(this.shakeTimer.Duration);
            this.shakeTimer.Start();
            this.cycleTimer.Stop();
        }
        /// <summary>
        /// Moves from rotation to settling: starts settleTimer, shakes the camera for rotateTimer's
        /// duration and stops the emitter.
        /// </summary>
        private void FinishRotation(FrameContext frame)
        {
            GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_earthquake_shake", new Vector3?(), Kind.Option4, (string)null);
            this.rotateTimer.Stop();
            this.settleTimer.Start();
            frame.Input2.Camera.Shake(this.rotateTimer.Duration);
            this.emitter.Stop();
        }
        private void StartRotation(FrameContext frame)
        {
            // Picks the sound by direction: leaving level (0) for a tilt plays rotate_down, and a
            // tilt returning to level plays rotate_up; anything else plays the shake sound.
            if ((double)this.startAngle == 0.0 && (double)this.targetAngle != 0.0)
                GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_earthquake_rotate_down", new Vector3?(), Kind.Option4, (string)null);
            else if ((double)this.startAngle != 0.0 && (double)this.targetAngle == 0.0)
                GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_earthquake_rotate_up", new Vector3?(), Kind.Option4, (string)null);
            else
                GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_earthquake_shake", new Vector3?(), Kind.Option4, (string)null);
            // The rotation gets a larger burst of 100 particles, against 20 for the shake.
            this.emitter.capacity = 100;
            this.emitter.Restart();
            this.rotateTimer.Start();
            this.shakeTimer.Stop();
            // This shake starts with the rotation but lasts settleTimer's duration.
            frame.Input2.Camera.Shake(this.settleTimer.Duration);
        }
        private void EndSettle(FrameContext frame)
        {
            if (!this.hasStarted)
            {
                this.cycleTimer.Start();
                this.hasStarted = true;
            }
            this.settleTimer.Stop();
        }
        public override void Reset()
        {
            base.Reset();
            // With rotation disabled the camera angle was never changed here, so it is not reset
            // to 0.
            if (!this.rotationAllowed)
                return;
            GameContext.GetCurrent().GetViewManager().Camera.SetAngle(0.0f);
        }
        public void PreUpdate(FrameContext frame)
        {
            // While zoomed in, each frame cuts particle capacity and camera angle by 20 percent,
            // and startAngle follows the camera so a later rotation starts from the current angle.
            if ((double)frame.Input2.ZoomLevel > 0.0)
            {
                this.emitter.capacity = (int)(this.emitter.capacity * 0.8f);
                if (this.rotationAllowed)
                {
                    CameraBase camera = frame.Input2.Camera;
                    camera.SetAngle(camera.GetAngle() * 0.8f);
                }
                this.startAngle = frame.Input2.Camera.GetAngle();
            }
            else
            {
                // A Scale.Y of 0 means the height is unset; it is filled once from the terrain
                // height at the camera's X offset.
                if ((double)this.emitter.Scale.Y == 0.0)
                    this.emitter.Scale = new Vector3(40f, (float)frame.Input.GetHeightAtX(frame.Input2.Camera.GetOffsetX()), 1f);
                // All four timers advance before the expiry checks, so one phase can end and the
                // next begin in the same frame.
                this.rotateTimer.ApplyState((UpdateContext)frame);
                this.cycleTimer.ApplyState((UpdateContext)frame);
                this.shakeTimer.ApplyState((UpdateContext)frame);
                this.settleTimer.ApplyState((UpdateContext)frame);
                // While ending, the camera angle decays 10 percent per frame, so 0.273 radians
                // drops to about 0.095 after 10 frames.
                if (this.isEnding)
                {
                    this.SetIsRotating(false);
                    if (this.rotationAllowed)
                    {
                        CameraBase camera = frame.Input2.Camera;
                        camera.SetAngle(camera.GetAngle() * 0.9f);
                    }
                }
                else
                {
                    // Expiry checks go in phase order: an ended shake starts the rotation, an
                    // ended settle ends the settle phase, and an ended cycle starts a new shake.
                    if (this.shakeTimer.IsExpired)
                        this.StartRotation(frame);
                    if (this.settleTimer.IsExpired)
                        this.EndSettle(frame);
                    if (this.cycleTimer.IsExpired)
                        this.StartShake();
                    if (this.rotateTimer.IsRunning)
                    {
                        // Squaring the elapsed fraction eases the turn in: halfway through, only a
                        // quarter is done, so going from 0 to 0.273 gives 0.068.
                        float num1 = this.rotateTimer.GetElapsedFraction();
                        float num2 = num1 * num1;
                        if (this.rotationAllowed)
                        {
                            CameraBase camera = frame.Input2.Camera;
                            camera.SetAngle(this.startAngle * (1f - num2) + this.targetAngle * num2);
                        }
                        // Read back from the camera, so with rotation disabled currentAngle, and
                        // then startAngle, stay at the camera's own angle.
                        this.currentAngle = frame.Input2.Camera.GetAngle();
                        if (this.rotateTimer.IsExpired)
                        {
                            this.FinishRotation(frame);
                            // isRotating is true only when the finished turn ended at a positive
                            // angle.
                            if ((double)this.targetAngle > 0.0)
                                this.SetIsRotating(true);
                            else
                                this.SetIsRotating(false);
                            // The next rotation starts from here and heads back to level, because
                            // targetAngle becomes 0.
                            this.startAngle = this.currentAngle;
                            this.targetAngle = 0.0f;
                        }
                    }
                    Loader lb = this.sharedRandom;
                    CameraBase le1 = GameContext.GetCurrent().GetViewManager().Camera;
                    // The emitter sits 4 units right of the camera, at half its height band.
                    this.emitter.Position = new Vector3(le1.GetPosition().X + 4f, this.emitter.Scale.Y / 2f, 0.0f);
                    this.emitter.Update((UpdateContext)frame, true);
                }
            }
        }
        public void Process(FrameContext frame)
        {
            this.emitter.Draw(frame.Input2);
        }
    }
}
