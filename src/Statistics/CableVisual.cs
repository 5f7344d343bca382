/*
 * Draws one rope segment by placing a cable mesh along the line between two particles, rebuilding
 * its world matrix from their current positions on every Draw.
 */
using Microsoft.Xna.Framework;
using System;

using Contracts;
using Interop2;
using Protocols;

namespace Statistics {
    public class CableVisual {
        private static Vector3 dir = new Vector3(0, 0, 1);
        private MeshNode pokerCable;
        private float dist;

        private Matrix world;
        private Particle point1;
        private Particle point2;

        public CableVisual(Particle point1, Particle point2) {
            this.point1 = point1;
            this.point2 = point2;
            pokerCable = GameContext.GetCurrent().GetScreenManager().CreateAsset("PlungerCable_1", AnimationData.Type.Idle);
            dist = 0.525f;
        }

        public void Draw(FrameContext graphics) {
            Vector3 dirOrg = point2.GetPosition() - point1.GetPosition();
            float len = dirOrg.Length();
            dirOrg /= len;
            // Tilting the direction toward +Z gives a helper vector; crossing it with the
            // direction and back again yields side and up axes perpendicular to the segment and to
            // each other.
            Vector3 up = dirOrg + new Vector3(0f, 0f, 1f);
            up.Normalize();
            Vector3 side = Vector3.Cross(up, dirOrg);
            side.Normalize();
            up = Vector3.Cross(dirOrg, side);

            // The rows hold the segment direction, up and side axes, with point1 as translation,
            // so the mesh's local X axis runs from point1 toward point2.
            Matrix m = new Matrix();
            m.M11 = dirOrg.X;
            m.M12 = dirOrg.Y;
            m.M13 = dirOrg.Z;
            m.M14 = 0.0f;
            m.M21 = up.X;
            m.M22 = up.Y;
            m.M23 = up.Z;
            m.M24 = 0.0f;
            m.M31 = side.X;
            m.M32 = side.Y;
            m.M33 = side.Z;
            m.M34 = 0.0f;
            m.M41 = point1.GetPosition().X;
            m.M42 = point1.GetPosition().Y;
            m.M43 = point1.GetPosition().Z;
            m.M44 = 1.0f;

            // Stretches only local X, by len / dist; for example, a segment 1.05 long with dist
            // 0.525 gives a scale of 2.
            world = Matrix.CreateScale(len / dist, 1.0f, 1.0f) * m;
            pokerCable.Draw(world, graphics.Input2, Permissions.Option8);
        }

    }
}
