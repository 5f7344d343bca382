/*
 * A point mass moved by Verlet integration: velocity is implicit in the gap between the current
 * and previous positions, and fixed particles ignore both integration and translation.
 */
using Microsoft.Xna.Framework;

namespace Statistics {
    public class Particle {
        private static Vector3 fall = new Vector3(0f, 0f, -9f);
        public bool isFixed = false;
        private Vector3 position;
        public Vector3 Acceleration = fall;
        private Vector3 lastPosition;

        public Vector3 GetPosition() {
            return position;
        }

        public void SetPosition(Vector3 value) {
            position = value;
            // Resetting lastPosition as well zeroes the implied velocity, so a moved particle does
            // not fly off.
            lastPosition = value;
        }

        public Particle(Vector3 pos) {
            this.SetPosition(pos);
        }

        public void Translate(Vector3 p) {
            if (!isFixed)
                position += p;
        }

        public void Integrate(GameTime gameTime) {
            if (isFixed)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector3 temp = position;
            // With gravity of -9 on Z and dt of 1/60 s, the acceleration term adds -0.0025 to Z
            // per step, on top of the carried-over motion.
            position += position - lastPosition + Acceleration * dt * dt;
            lastPosition = temp;
        }
    }
}
