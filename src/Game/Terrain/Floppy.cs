/*
 * A static floppy model that spins about Z by one unit per second of game time. Whenever it gets a
 * new parent, it places itself at a fixed offset above that parent, raised by the parent's
 * CurrentScale.
 */
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
    public class Floppy : Components.SceneObject
    {
        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, base.Slot);
        }

        public override bool IsStatic()
        {
            return true;
        }

        private Microsoft.Xna.Framework.Vector3 offset = new Vector3(-0.5f, 0f, 0.7f);

        public Floppy() : base(true, Callbacks.Priority.Low, Scripting.Switch.On)
        {
            renderState = GetPrimaryService().LoadModel("Floppy_1");
        }

        public void PlaceAbove(Components.SceneObject holder)
        {
            if (holder != (Scripting.Context)null)
            {
                // With a parent CurrentScale of 2, the local position becomes (-0.5, 0, 2.7); a
                // null parent leaves the position unchanged.
                this.Position2 = this.offset + new Vector3(0f, 0f, holder.CurrentScale);
            }
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            this.rotation.Z += ((1f * ((float)frame.Time.ElapsedGameTime.TotalSeconds)));
            // The rotation is changed directly, so the matrix is invalidated for the new angle to
            // take effect.
            this.InvalidateMatrix();
        }

        protected override void OnParentChanged(Scripting.IMovable parent)
        {
            base.OnParentChanged(parent);
            this.PlaceAbove(parent as Components.SceneObject);
        }
    }
}
