/*
 * A chain of particles linked by distance springs between two fixed endpoints, drawn as one cable
 * mesh per segment. Each simulation step applies Verlet motion followed by several relaxation
 * passes. The constructor lays the particles out evenly, Reposition re-spaces them after the
 * endpoints move, Simulate advances the physics, and Draw renders each segment.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Interop2;
using Profiles;

namespace Statistics {
    public class Rope {
        /// <summary>
        /// Each Simulate runs this many passes over all springs; with springK below 1, a single
        /// pass only partly restores each length.
        /// </summary>
        private const int numIterations = 5;
        private Particle point1;
        private Particle point2;

        public Particle GetHead() {
            return point1;
        }

        private void SetHead(Particle value) {
            point1 = value;
        }

        public Particle GetTail() {
            return point2;
        }

        private void SetTail(Particle value) {
            point2 = value;
        }

        private List<CableVisual> cables = new List<CableVisual>();
        private List<Constraint> springs = new List<Constraint>();
        private List<Particle> points = new List<Particle>();

        public Rope(Vector3 point1, Vector3 point2, int numSegments, float springK = 0.1f) {
            // Example: from (0,0,0) to (3,0,0) with 3 segments gives particles at x 0, 1, 2 and 3,
            // each spring with rest length 1.
            Vector3 distVec = (point2 - point1) / numSegments;
            Vector3 next = point1;
            Particle last = new Particle(point1);

            points.Add(last);

            for (int i = 0; i < numSegments; i++) {
                next += distVec;
                Particle nextP = new Particle(next);
                DistanceConstraint spr = new DistanceConstraint(last, nextP, springK);
                CableVisual cab = new CableVisual(last, nextP);

                cables.Add(cab);
                points.Add(nextP);
                springs.Add(spr);

                last = nextP;
            }

            SetHead(points[0]);
            SetTail(points[points.Count - 1]);

            // Fixed ends ignore Integrate and Translate; they move only through SetPosition.
            GetHead().isFixed = true;
            GetTail().isFixed = true;
        }

        public void Reposition() {
            // Spreads the points evenly between the current head and tail; the last iteration puts
            // the tail back at about its own position, and each spring takes the new spacing as
            // its rest length.
            Vector3 distVec = (GetTail().GetPosition() - GetHead().GetPosition()) / cables.Count;
            Vector3 next = GetHead().GetPosition();

            for (int i = 0; i < cables.Count; i++) {
                next += distVec;
                // SetPosition also clears each particle's implied velocity.
                points[i + 1].SetPosition(next);
                springs[i].Initialize();
            }
        }

        public void Simulate(GameTime gameTime) {
            foreach (Particle p in points) {
                p.Integrate(gameTime);
            }

            // Springs are solved in order, each seeing the positions the previous one just
            // changed.
            for (int i = 0; i < numIterations; i++) {
                foreach (Constraint s in springs) {
                    s.Solve();
                }
            }
        }


        public void Draw(FrameContext graphics) {
            foreach (CableVisual c in cables) {
                c.Draw(graphics);
            }
        }

    }
}
