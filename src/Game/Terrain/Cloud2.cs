/*
 * A drifting background model. The constructor picks a random Cloud_ variant and a leftward X
 * drift, Apply moves the position by that drift scaled by elapsed time, and each activation
 * attaches a TimedActor with 70.
 */
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
    public class Cloud2 : Components.SceneObject, Layout.IMovement, Scripting.IUpdatable
    {
        private const float BaseDrift = 0.68f;
        private const int VariantCount = 3;
        private Vector3 drift;

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public Cloud2()
            : base(true, Callbacks.Priority.High, Scripting.Switch.On)
        {
            Profiles.Loader random = new Profiles.Loader();

            renderState = GetPrimaryService().LoadModel("Cloud_" + random.NextIntInRange(1, VariantCount).ToString());

            // Drift X is -0.68 plus a random share of 0.1, e.g. a variation of 0.05 gives -0.63
            // units/s, so each cloud moves left at a slightly different speed.
            float variation = (float)random.NextDouble()*0.1f;

            drift = new Microsoft.Xna.Framework.Vector3(-BaseDrift + variation,
                0f, 0f);
        }

        protected override void OnActiveChanged(bool active)
        {
            base.OnActiveChanged(active);

            if (active)
            {
                AddChild(new Components.TimedActor(70f, this, true));
            }
        }

        public void Apply(Statistics.UpdateContext context)
        {
            // Same move pattern as Bird.Apply: move, refresh the X notifier, invalidate the
            // matrix.
            position += drift*(float)context.Time.ElapsedGameTime.TotalSeconds;

            xNotifier.Remove(this);

            InvalidateMatrix();
        }

        public override void Remove(Interop2.FrameContext frame)
        {
            base.Remove(frame);
        }
    }
}
