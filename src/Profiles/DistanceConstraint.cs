/*
 * A spring between two particles that pulls their distance back toward the length they had when
 * the constraint was last initialized.
 */
using Microsoft.Xna.Framework;

using Statistics;

namespace Profiles {
    public class DistanceConstraint : Constraint {
        private Particle point1;
        private Particle point2;
        private float length;
        private float springK;

        public DistanceConstraint(Particle point1, Particle point2, float springK) {
            this.point1 = point1;
            this.point2 = point2;
            this.springK = springK;
            Initialize();
        }

        public override void Initialize() {
            // Captures the current separation as the rest length; Rope calls this again after
            // repositioning particles.
            length = (point1.GetPosition() - point2.GetPosition()).Length();
        }

        public override void Solve() {
            Vector3 dV = point2.GetPosition() - point1.GetPosition();
            float aL = dV.Length();
            // Example with rest length 1, current length 2 and springK 0.1: vF is 0.05·dV with
            // length 0.1, so each end moves 0.05 inward and the gap becomes 1.9; a fixed end
            // ignores Translate, so only half the correction then applies.
            Vector3 vF = springK * (aL - length) / aL * dV;
            point1.Translate(vF / 2);
            point2.Translate(-vF / 2);
        }
    }
}
