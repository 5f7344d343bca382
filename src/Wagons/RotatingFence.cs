/*
 * Fence that faces one of four directions, each mapped to a fixed Z rotation. It starts facing
 * Front.
 */
using Gameplay;
using System;

namespace Wagons
{
    public class RotatingFence : AttachableItem
    {
        public enum FenceFacing
        {
            Left,
            Back,
            Front,
            Right
        }

        private FenceFacing facing;

        [System.Runtime.CompilerServices.SpecialName]
        public FenceFacing GetWorldPosition()
        {
            return this.facing;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFacing(FenceFacing q)
        {
            this.facing = q;
            // Left and any unlisted value give 4.712389 (3π/2), Back gives π, Right π/2 and Front
            // 0. The angle is assigned, not added, and the enum order is not the order of the
            // angles.
            switch (q)
            {
                case FenceFacing.Left:
                default:
                    this.rotation.Z = 4.712389f;
                    break;
                case FenceFacing.Back:
                    this.rotation.Z = (float)Math.PI;
                    break;
                case FenceFacing.Right:
                    this.rotation.Z = (float)Math.PI / 2f;
                    break;
                case FenceFacing.Front:
                    this.rotation.Z = 0f;
                    break;
            }
            this.InvalidateMatrix();
        }

        public RotatingFence() : base("Fence_2", 0f, 0.5f, 0.5f, new Profiles.Shape(1f, 1f, 0f, 0f))
        {
            // Applying the facing here makes the field and the rotation agree from the start.
            this.SetFacing(FenceFacing.Front);
        }
    }
}
