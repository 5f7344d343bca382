/*
 * Abstract base for projectiles. The constructor places the item 2 units above the start point,
 * starts a countdown of Lifetime() seconds and sets up a trail emitter. Each Apply queries
 * entities around the flat position and destroys the item when it hits a living Worker between
 * heights 0 and 1.5 that accepts it. It also destroys the item on timeout or at ground level, then
 * calls Move. Subclasses steer through Thrust or Drift before calling base.Apply; DriftVector is
 * the shared heading that Thrust sets and Move scales by Speed.
 */
using System;

using Microsoft.Xna.Framework;

namespace Gameplay
{
    public abstract class ThrownItem : Game.Terrain.PhysicsBody, Layout.IMovement, Scripting.IUpdatable
    {
        public Scripting.Layer Layer () {
            return Scripting.Layer.Front;
        }

        /// <summary>
        /// Also sets the collider shape size and both extents of the hit query in Apply.
        /// </summary>
        protected virtual float BaseMass () {
            return 0.125f;
        }

        protected virtual float TurnRate () {
            return 0f;
        }

        protected virtual float Lifetime () {
            return 5f;
        }

        public ThrownItem(Vector3 start, float speed, Components.SceneObject owner)
            :base(true, 0f, 0.2f, 0f, null, Callbacks.Priority.High, Scripting.Switch.On) {
            renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Crate_1");
            renderState.SetLooping(false);
            SetPosition(new Vector3(0.25f));

            Speed = speed;
            // The spawn point is lifted 2 units, and FallingItem computes its vertical aim from
            // this lifted value.
            StartPosition = start + new Vector3(0f, 0f, 2f);
            Owner = owner;

            Position2 = StartPosition;
            LifeTimer = new Protocols.Countdown(Lifetime(), Callbacks.Priority.Low, null, false);
            LifeTimer.Start();

            Collider(new Profiles.Shape(BaseMass ()));

            Trail = new Contracts.ParticleEmitter(null, 0.2f);
            Trail.SetMode(Contracts.ParticleEmitter.EmitterMode.Trail);
        }

        protected float Speed;
        protected Microsoft.Xna.Framework.Vector3 StartPosition;
        protected Components.SceneObject Owner;
        protected Protocols.Countdown LifeTimer;
        protected Contracts.ParticleEmitter Trail;

        public virtual void Apply(Statistics.UpdateContext context)
        {
            var flatPosition = new Microsoft.Xna.Framework.Vector2(position.X , position.Y);

            var area = new App.Contracts.AreaQuery(flatPosition, BaseMass(), BaseMass());

            Query((Layout.IEntity hit) => {
                Worker worker = hit as Worker;

                if (hit is Worker && !worker.IsDead())
                {
                    // Hits outside the 0 to 1.5 height band return false to the query. Hits inside
                    // the band return true whether or not the worker accepts the item.
                    if (position.Z < 0f || position.Z > 1.5f)
                    {
                        return false;
                    }

                    if (((Components.SceneObject)worker).CanAcceptItem(context.Input))
                    {
                        var impact = new Microsoft.Xna.Framework.Vector3(hit.WorldPosition.X, hit.WorldPosition.Y, 0f);
                        // The explosion reuses the worker's mesh at its ground-projected position
                        // and is added as a child of this item before Destroy.
                        AddChild(new Effects.ModelExplosion(worker.RenderState.GetMesh(), impact, hit.Velocity(), hit.Position(), Profiles.ParticleEmitter.EmitterPreset.Default));

                        Destroy(false);
                    }
                }

                return true;
            }, ref area);

            LifeTimer.ApplyState(context);

            // Expiry, or reaching world Z of 0 or less, destroys the item; Move still runs
            // afterwards in this same call.
            if (LifeTimer.IsExpired || WorldPosition .Z <= 0 )
            {
                Destroy(false);
            }

            Move(context);
        }

        protected virtual void Move(Statistics.UpdateContext context)
        {
            var elapsed = (float)context.Time.ElapsedGameTime.TotalSeconds;
            // Speed is applied to the normalized DriftVector on every update, so the length that
            // Thrust receives does not matter.
            Velocity(DriftVector * Speed);
            Position2 = Position2 + Velocity2() * elapsed;
            InvalidateMatrix();
        }

        /// <summary>
        /// Folds the angle back by a single 2π. Results therefore lie in [-π, π] only for inputs
        /// within (-3π, 3π), which covers the differences of two Atan2 results used in Thrust.
        /// </summary>
        private float WrapAngle(float angle)
        {
            var pi = (float)Math.PI;

            if (angle < -pi)
            {
                angle += 2 * pi;
            }
            if (angle > pi)
            {
                angle -= 2 * pi;
            }

            return angle;
        }


        protected void Thrust(Vector3 direction)
        {
            // With a turn rate, the planar heading turns toward direction by at most TurnRate
            // radians per call. Example: current 0 and target 0.5 give forward -0.5 and backward
            // 0.5, so turnSign is +1 and the heading rotates counter-clockwise. Once the gap is
            // under 0.01 rad, the heading snaps exactly onto direction.
            if (TurnRate() > 0)
            {
                var targetAngle = (float)Math.Atan2(direction.Y, direction.X);
                var currentAngle = (float)Math.Atan2(DriftVector.Y, DriftVector.X);

                var forward = WrapAngle(currentAngle - targetAngle);
                var backward = WrapAngle(targetAngle - currentAngle);

                if (Math.Abs(Math.Min(forward, backward)) < 0.01f)
                {
                    DriftVector = direction;
                }
                else
                {
                    var turnSign = forward < backward ? 1f : -1f;
                    DriftVector = Microsoft.Xna.Framework.Vector3.Transform(DriftVector, Microsoft.Xna.Framework.Matrix.CreateRotationZ(TurnRate () * turnSign));
                }

                // Only the planar heading is rate-limited; the vertical component follows the
                // requested direction at once.
                DriftVector.Z = direction.Z;
            }
            else
            {
                DriftVector = direction;
            }

            DriftVector.Normalize();

            // Model yaw follows the new heading, and the Z-rotation notifier is refreshed.
            rotation.Z  = (float)Math.Atan2(DriftVector.Y, DriftVector.X);
            zNotifier.Remove(this);
            InvalidateMatrix();
        }

        protected void Drift(Vector3 target)
        {
            Thrust(target - WorldPosition );
        }

        public override bool Collides(Layout.IEntity other)
        {
            // Projectiles pass through other projectiles, torches and workers; worker hits are
            // handled by the query in Apply instead.
            if (other is ThrownItem || other is Torch || other is Worker)
            {
                return false;
            }

            return base.Collides(other);
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            // The trail restarts whenever it has stopped, so it keeps emitting through the item's
            // life; its offset trails by 0.2 of the current velocity.
            Trail.Update(frame, true);

            if (!Trail.IsActive)
            {
                Trail.Restart();
            }

            Trail.Position = WorldPosition ;
            Trail.Offset = Velocity2() * 0.2f;
        }

        public override void Remove(Interop2.FrameContext frame)
        {
            base.Remove(frame);
            // The trail is drawn after the base draw.
            Trail.Draw(frame.Input2);
        }
    }
}
