/*
 * Track end point for MineCart, which reads its WorldPosition to place the cart. The public
 * methods set its Z rotation to a fixed angle and invalidate the matrix so the change is drawn.
 */
using Callbacks;
using Components;
using Profiles;
using Scripting;
using System;

namespace Game.Terrain
{
    public class TrackSegment : SceneObject
    {
        private Sender segmentSender;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(this.segmentSender, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public TrackSegment() : base(false, Priority.High, Switch.On)
        {
            this.renderState = this.GetPrimaryService().LoadModel("Tunnel");
        }

        public void TurnAround()
        {
            // A half turn. The angle is assigned, not added, so repeated calls give the same
            // result.
            rotation.Z = (float)Math.PI;
            this.InvalidateMatrix();
        }

        public void Refresh2()
        {
            // Changes no angle; it only invalidates the matrix.
            this.InvalidateMatrix();
        }

        public void ShouldUseAltStatus()
        {
            // A quarter turn, opposite to FaceLeft's -π/2.
            rotation.Z = (float)Math.PI / 2f;
            this.InvalidateMatrix();
        }

        public void FaceLeft()
        {
            rotation.Z = -(float)Math.PI / 2f;
            this.InvalidateMatrix();
        }
    }
}
