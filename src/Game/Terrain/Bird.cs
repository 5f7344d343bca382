/*
 * A scene object that moves along X at a fixed speed while grounded and, once airborne, keeps its
 * existing velocity, with a model chosen per layer kind in ApplyTerrain. ApplyState switches the
 * airborne flag and heading. Apply moves the object each update and drops the vertical velocity
 * once a descent reaches MinAltitude. CanAcceptItem destroys an airborne instance that is below
 * MinAltitude. Altitude goes through the Sprite sender, whose setter SetAltitude writes position.Z
 * back.
 */
using Microsoft.Xna.Framework;
using System;

namespace Game.Terrain
{
    public class Bird : Components.SceneObject, Layout.IMovement, Scripting.IUpdatable, Protocols.IInteractive
    {
        private const float FlySpeed = 1.5f;
        /// <summary>
        /// Altitude threshold used by both Apply and CanAcceptItem: a descending flight stops
        /// moving vertically at or below it, and an airborne bird under it is destroyed.
        /// </summary>
        private const float MinAltitude = 9f;
        private const float ClimbSpeed = 2.5f;
        private const int DropCount = 3;
        private Microsoft.Xna.Framework.Vector3 flightVelocity;
        protected Profiles.Sender Sprite;
        private Effects.ActorBehavior behavior;
        private bool airborne;
        private bool descending;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            // Sprite carries position.Z and comes first; the remaining entries are the same
            // notifier set that Cloud2 pushes.
            buffer.PushAll(Sprite, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        public bool IsAirborne()
        {
            return airborne;
        }

        /// <summary>
        /// Taking off picks a fresh random heading from the primary service. Landing resets the
        /// heading to 0, so a grounded bird faces +X, the direction Apply moves it.
        /// </summary>
        public void ApplyState(bool value)
        {
            airborne = value;

            if (airborne)
            {
                rotation.Z = GetPrimaryService().NextAngle();
            }
            else
            {
                rotation.Z = 0f;
            }
        }

        public override void Initialize()
        {
            useAnimationPredicates = true;
            // The getter reads position.Z, the setter is SetAltitude, and the trailing predicate
            // always returns false.
            Sprite = Statistics.NetSerializers.CreateSender(Callbacks.Priority.High, entity => (entity as Bird).position.Z,
                new Callbacks.ItemHandler<float>(SetAltitude), () => false);

            base.Initialize();
        }

        public Bird()
            : base(true, Callbacks.Priority.High, Scripting.Switch.On)
        {
            // Default model; ApplyTerrain may replace it once the layer kind is known.
            renderState = GetPrimaryService().LoadModel("Bird_1");
            renderState.Play(Contracts.AnimationData.Type.Fly);

            SetLayer(Contracts.Kind.Option1);
        }

        protected override void ApplyTerrain()
        {
            base.ApplyTerrain();

            // Option4, Option5/Option7 and Option6 each get their own model, and Option6 plays
            // Swim instead of Fly; every other kind falls back to the default bird.
            switch (GetLayer())
            {
                case Contracts.Kind.Option4:
                {
                    renderState = GetPrimaryService().LoadModel("SpookyBird_1");
                    renderState.Play(Contracts.AnimationData.Type.Fly);

                    break;
                }
                case Contracts.Kind.Option5:
                case Contracts.Kind.Option7:
                {
                    renderState = GetPrimaryService().LoadModel("Ufo_1");
                    renderState.Play(Contracts.AnimationData.Type.Fly);

                    break;
                }
                case Contracts.Kind.Option6:
                {
                    renderState = GetPrimaryService().LoadModel("Fish_1");

                    renderState.Play(Contracts.AnimationData.Type.Swim);

                    break;
                }
                default:
                {
                    renderState = GetPrimaryService().LoadModel("Bird_1");
                    renderState.Play(Contracts.AnimationData.Type.Fly);

                    break;
                }
            }
        }

        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);

            if (active)
            {
                // A new TimedActor with 45 is attached on every activation, not only the first.
                AddChild(new Components.TimedActor(45f, this, true));
            }
        }

        public override bool CanAcceptItem(Entities.TrackMap map)
        {
            // Returns true only when it destroys the bird, for example while airborne at Z 8.5.
            if (IsAirborne() && Position2.Z < MinAltitude)
            {
                Destroy(false);

                return true;
            }

            return false;
        }

        public void Apply(Statistics.UpdateContext context)
        {
            // While grounded, velocity is reset every update to 1.5 units/s along X. While
            // airborne, flightVelocity is left unchanged, except that a descending bird at or
            // below MinAltitude loses its Z component: (1.5, 0, -2) becomes (1.5, 0, 0).
            if (!IsAirborne())
            {
                flightVelocity = new Microsoft.Xna.Framework.Vector3(FlySpeed, 0f, 0f);
            }
            else if (descending && Position2.Z <= MinAltitude)
            {
                flightVelocity = new Microsoft.Xna.Framework.Vector3(flightVelocity.X, flightVelocity.Y, 0f);
            }

            // Step scaled by elapsed seconds, e.g. 1.5 * 0.016 = 0.024 units; the X notifier and
            // the matrix are refreshed after every move.
            position += flightVelocity*(float)context.Time.ElapsedGameTime.TotalSeconds;

            xNotifier.Remove(this);

            InvalidateMatrix();
        }

        public override void Add(Interop2.FrameContext frame)
        {
            // Airborne birds that are not descending skip the base Add; grounded or descending
            // birds run it.
            if (IsAirborne() && !descending)
            {
                return;
            }

            base.Add(frame);
        }

        /// <summary>
        /// Writes altitude through the entity argument but invalidates this instance's matrix.
        /// </summary>
        private void SetAltitude(Scripting.Context entity, float altitude)
        {
            (entity as Bird).position.Z = altitude;
            InvalidateMatrix();
        }
    }
}
