/*
 * A spinning screw scene object. The constructor loads the "Screw_1" model and a glowing particle
 * emitter parented to it at Z 0.25. Each Add pins the screw's Z at 0.25, turns it around Z and
 * updates the emitter, and Remove draws the emitter. The two animation methods draw the model with
 * different permission combos.
 */
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
    public class ScrewPart : Components.SceneObject, Statistics.IDrawable, IShopReceiver, Entities.IEntityMover, Layout.IAnimatable, Scripting.IUpdatable
    {
        private const float RotationSpeed = 1f;

        protected Contracts.ParticleEmitter ScrewBody;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public ScrewPart()
            : base(false, Callbacks.Priority.High, Scripting.Switch.On)
        {
            renderState = GetPrimaryService().LoadModel("Screw_1");
            // The emitter is restarted and given this screw as ParentNode before Add first updates
            // it.
            ScrewBody = new Contracts.ParticleEmitter(null, 0.2f);
            ScrewBody.SetMode(Contracts.ParticleEmitter.EmitterMode.Glow);
            ScrewBody.Restart();
            ScrewBody.ParentNode = this;
            ScrewBody.Position = new Vector3(0f, 0f, 0.25f);
        }

        public override void Add(Interop2.FrameContext frame)
        {
            base.Add(frame);
            position.Z = 0.25f;
            // Adds 1 radian per second of game time. At 60 frames per second that is about 0.0167
            // per frame.
            rotation.Z += 1f * (float)frame.Time.ElapsedGameTime.TotalSeconds;
            // Needed after both position and rotation change, so that TransformMatrix is rebuilt
            // before the draw methods use it.
            InvalidateMatrix();
            ScrewBody.Update(frame, true);
        }

        public override void Remove(Interop2.FrameContext frame)
        {
            base.Remove(frame);
            // The emitter is drawn here, after the base Remove, and not in the animation methods.
            ScrewBody.Draw(frame.Input2);
        }

        public int GetRenderLayer()
        {
            return 1;
        }

        public void PlayOpenAnimation(Interop2.FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo139);
        }

        public void PlayCloseAnimation(Interop2.FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Contracts.Permissions.Combo72);
        }
    }
}
