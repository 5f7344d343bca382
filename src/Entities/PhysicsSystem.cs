using System.Linq;
using Game.Terrain;
using Layout;
using Presentation;
using Scripting;
using Statistics;

namespace Entities
{
    public class PhysicsSystem : ItemTrackingComponent, IPresentationPass
    {
        private ContactResolver contacts;
        private EntityFilter<TrackMap> maps;

        /// <summary>
        /// Only physics bodies that are not kinematic are integrated.
        /// </summary>
        public PhysicsSystem() : base(new AndFilter(new TypeFilter<PhysicsBody>(), new NotFilter(new TypeFilter<IKinematic>())))
        {
        }


        public override void Attach(GameSession gameSession)
        {
            base.Attach(gameSession);
            maps = new EntityFilter<TrackMap>(gameSession.GetEntityManager());
            contacts = new ContactResolver(gameSession);
        }

        private TrackMap GetMap()
        {
            return maps.Items.First();
        }

        public void Present(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.GameTime elapsedTime)
        {
            // Contacts are resolved before integration, so positions are corrected before this
            // frame's movement.
            contacts.Reset();
            ResolveContacts();

            foreach (PhysicsBody label in TrackedItems)
            {
                if (!label.Settled || label.IsStatic || !label.IsActive || label.Parent != null)
                {
                    continue;
                }

                var visible = label.IsInZoomArea;
                // Integrated when movable and visible, or solid and not visible; other bodies stay
                // where they are.
                if (!(label.IsMovable && visible || label.IsSolid && !visible))
                {
                    continue;
                }

                label.Integrate((float) gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        private void ResolveContacts()
        {
            // collision resolution
            foreach (var label in contacts.GetContacts())
            {
                if (!(label.Primary is PhysicsBody) || !(label.Secondary is PhysicsBody))
                {
                    continue;
                }

                var bodyA = label.Primary as PhysicsBody;
                var bodyB = label.Secondary as PhysicsBody;
                if (bodyA.Airborne || bodyB.Airborne)
                {
                    continue;
                }

                var movesA = bodyA.Mass() > 0f;
                var movesB = bodyB.Mass() > 0f;
                // A pair where neither body has positive mass is skipped.
                if (!movesA && !movesB)
                {
                    continue;
                }

                // Reduced mass of the pair. Example: inverse masses 0.5 and 0.5 give 1.
                var combinedMass = 1f / (bodyA.InverseMass + bodyB.InverseMass);
                // Overlap up to 0.01 is ignored, and only 99% of the rest is corrected. Example:
                // weight 0.11 with combined mass 1 moves the bodies apart by 0.099 along the
                // contact normal.
                var correction = (float) System.Math.Max(label.Weight - 0.01f, 0f) * combinedMass * 0.99f * label.Position();
                if (movesA)
                {
                    label.Primary.Move(-bodyA.InverseMass * correction);
                }

                if (movesB)
                {
                    label.Secondary.Move(bodyB.InverseMass * correction);
                }

                var relativeSpeed = Microsoft.Xna.Framework.Vector3.Dot(bodyB.Velocity2() - bodyA.Velocity2(), label.Position());
                // Impulse is applied only when the bodies approach or rest (relativeSpeed <= 0),
                // and not below -1,000,000. NaN fails both checks and is skipped.
                if (!(relativeSpeed > 0) && !(relativeSpeed < -1000000.0f))
                {
                    // The lower restitution of the two bodies is used. With 0 the approach speed
                    // along the normal is removed; with 1 it is reversed.
                    var restitution = System.Math.Min(bodyA.ShouldUseAltStatus(), bodyB.ShouldUseAltStatus());
                    var impulse = -(1f + restitution) * relativeSpeed * combinedMass * label.Position();
                    if (movesA)
                    {
                        bodyA.Velocity(bodyA.Velocity2() - bodyA.InverseMass * impulse);
                    }

                    if (movesB)
                    {
                        bodyB.Velocity(bodyB.Velocity2() + bodyB.InverseMass * impulse);
                    }
                }
            }
        }
    }
}
