/*
 * Flies a payload from a cannon wagon toward a physics body. The wagon builds the shot, which
 * reparents the payload under it, then calls ReturnToWagon and later Launch. Launch sets the start
 * velocity from ComputeLaunchVelocity plus a constant downward pull, then detaches the shot into
 * world space. After that, Apply integrates the motion on each update. Near the target or below
 * ground, Apply decides whether the payload triggers, counts as a hit or the shot sleeps.
 */
using System;
using Microsoft.Xna.Framework;
using Callbacks;
using Entities;
using Game.Terrain;
using Gameplay;
using Layout;
using Presentation;
using Profiles;
using Scripting;
using Statistics;
using Support;

namespace Components
{
    public class CannonShot : SceneNode, IMovement, Scripting.IUpdatable, IAffected
    {
        /// <summary>
        /// This is added to Acceleration on each update, so it acts as the constant pull: (0, 0,
        /// -12) after Launch and zero before it.
        /// </summary>
        public Vector3 Velocity5;
        /// <summary>
        /// This is integrated into Position2 on each update, so it holds the shot's travel speed;
        /// zero means the shot has not been launched yet.
        /// </summary>
        public Vector3 Acceleration;

        protected Sender positionSensor;
        protected Sender speedSensor;

        /// <summary>
        /// Payload offset while the shot is carried on the wagon; launchOffset mirrors it in X.
        /// </summary>
        private readonly Vector3 wagonOffset = new Vector3(-0.27f, 0f, 0.5f);
        private readonly Vector3 launchOffset = new Vector3(0.27f, 0f, 0.5f);

        private Sender targetSender;
        private PhysicsBody target;

        public float Drag = 0.9f;

        private float flightTime;
        private bool leadTarget;
        private bool tiltWithFlight;

        public event EventHandler<EventArgs> Finished;
        public event EventHandler<EventArgs> Launched;

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(positionSensor, speedSensor, targetSender, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public Layer Layer() => Scripting.Layer.Front;

        public bool IsActive => true;

        public override void Initialize()
        {
            useAnimationPredicates = true;

            // positionSensor syncs Acceleration, not the position.
            positionSensor = NetSerializers.CreateSender(Priority.Medium,
                o => ((CannonShot)o).Acceleration,
                (o, value) => ((CannonShot)o).Acceleration = value,
                () => false);
            targetSender = NetSerializers.CreateSender<PhysicsBody>(Priority.Medium,
                o => ((CannonShot)o).target,
                (o, value) => ((CannonShot)o).target = value,
                FindById);
            // speedSensor syncs position.Z and rebuilds the matrix when a value arrives; it is
            // gated by HasParent.
            speedSensor = NetSerializers.CreateSender(Priority.Medium,
                o => ((CannonShot)o).position.Z,
                (o, value) =>
                {
                    CannonShot shot = (CannonShot)o;
                    shot.position.Z = value;
                    shot.InvalidateMatrix();
                },
                HasParent);

            base.Initialize();
        }

        public CannonShot(SceneObject payload, PhysicsBody target, bool leadTarget = true, float flightTime = 0.1f, bool tiltWithFlight = false)
            : base(true, Priority.Medium, Switch.On)
        {
            this.target = target;

            if (payload != null)
            {
                payload.Parent = this;
                payload.Position2 = wagonOffset;
            }

            this.flightTime = flightTime;
            this.leadTarget = leadTarget;

            Velocity5 = Vector3.Zero;
            Acceleration = Vector3.Zero;

            this.tiltWithFlight = tiltWithFlight;
        }

        public void Apply(UpdateContext context)
        {
            // Speed is updated before position. After Launch, with dt = 0.016 s, Acceleration.Z
            // drops by 12 * 0.016 = 0.192 per update.
            Acceleration += Velocity5 * (float) context.Time.ElapsedGameTime.TotalSeconds;
            Position2 = Position2 + Acceleration * (float) context.Time.ElapsedGameTime.TotalSeconds;

            if (tiltWithFlight)
            {
                SetVelocity(Velocity() + Acceleration * (float) context.Time.ElapsedGameTime.TotalSeconds / 3f);
            }

            speedSensor.Remove(this);

            // Before Launch both vectors are zero, so the shot stays put and skips the hit tests.
            if (Acceleration == Vector3.Zero)
                return;

            SceneObject payload = FindChild<SceneObject>();

            // Without a live payload there is nothing to deliver, so the shot stops updating.
            if (payload == null || payload.Removed)
            {
                SetAwake(false);
                return;
            }

            // Within 0.5 units of the target, dynamite is triggered unless IsReady already holds.
            // Any other payload counts only if the target is a Train that registers it as a
            // MaterialBlock, and only then is the hit effect spawned.
            if (Vector3.Distance(target.WorldPosition, payload.WorldPosition) < 0.5f)
            {
                Dynamite dynamite;

                if (ObjectLookup.TryCast<Dynamite, SceneObject>(payload, out dynamite))
                {
                    if (!dynamite.IsReady())
                        dynamite.Trigger();
                }
                else
                {
                    Wagons2.Train train = target as Wagons2.Train;

                    if (train != null && train.TryRegisterCount(payload as MaterialBlock, false))
                        AddChild(new CannonHitEffect(target.Position2));
                }
            }
            else if (WorldPosition.Z < 0f)
            {
                // Below ground, an exploding projectile that is not ready goes off. Otherwise the
                // shot sleeps at once where CanPlaceOnPart allows the payload, and elsewhere keeps
                // falling until Z < -5.
                if (payload is ExplodingProjectile projectile && !projectile.IsReady())
                {
                    projectile.Trigger();
                }
                else if (!context.Input.CanPlaceOnPart(payload, WorldPosition, false, false, null))
                {
                    if (WorldPosition.Z < -5f)
                        SetAwake(false);
                }
                else
                {
                    SetAwake(false);
                }
            }

            InvalidateMatrix();
        }

        /// <summary>
        /// Aims at the target minus launchOffset, optionally led by the target's velocity over
        /// flightTime, and crosses the horizontal gap in exactly flightTime. The lift of 6 *
        /// flightTime matches the -12 pull set in Launch: z(t) = 6T*t - 6t*t returns to launch
        /// height at t = T. Example: a gap of 6 units with T = 2 gives horizontal speed 3 and lift
        /// 12.
        /// </summary>
        public Vector3 ComputeLaunchVelocity()
        {
            Vector3 aimPoint = target.WorldPosition - launchOffset;

            if (leadTarget)
                aimPoint += target.Velocity2() * flightTime;

            Vector3 offset = aimPoint - WorldPosition;
            Vector2 horizontal = new Vector2(offset.X, offset.Y);

            float distance = horizontal.Length();
            float time = flightTime;
            float speed = distance / time;
            float lift = 6f * flightTime;

            horizontal = horizontal / distance * speed;

            return new Vector3(horizontal.X, horizontal.Y, lift);
        }

        public void Launch(TrackMap map)
        {
            Acceleration = ComputeLaunchVelocity();

            Vector3 direction = Acceleration;
            direction.Normalize();

            // The muzzle flash spawns only for dynamite shots, 0.35 units along the launch
            // direction from the muzzle point.
            if (FindChild<Dynamite>() != null)
                AddChild(new CannonFireEffect(WorldPosition + launchOffset + 0.35f * direction));

            Velocity5 = new Vector3(0f, 0f, -12f);

            FindChild<SceneObject>().Position2 = launchOffset;
            // The world position is copied before Parent becomes null so the shot stays where it
            // was.
            Position2 = WorldPosition;
            Parent = null;

            ExplodingProjectile projectile = FindChild<ExplodingProjectile>();

            if (projectile != null)
            {
                // An exploding projectile is armed and registered on the map as a blocker.
                projectile.Arm();
                map.AddBlocker(projectile);
            }
        }

        public bool IsBelowGround()
        {
            return WorldPosition.Z < 0f;
        }

        /// <summary>
        /// The wagon calls this when aiming finishes; the payload sits at (0, 0, -1) under the shot
        /// until Launch moves it to launchOffset.
        /// </summary>
        internal void ReturnToWagon()
        {
            FindChild<SceneObject>().Position2 = new Vector3(0f, 0f, -1f);
        }

        private bool HasParent()
        {
            return Parent != null;
        }
    }
}
