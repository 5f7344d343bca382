/*
 * Scene object whose model name comes from its constructor. Its visible flag, set through
 * ApplyState, decides whether it accepts items, and its scale is fixed at 1.
 */
using Callbacks;
using Components;
using Entities;
using Scripting;
using Statistics;

namespace Game.Terrain
{
    public class Cloud : SceneObject, IT
    {
        private bool visible;

        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool IsVisible()
        {
            return this.visible;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual void ApplyState(bool q)
        {
            this.visible = q;
        }

        /// <summary>
        /// Defaults to the "Cloud_1" model; Acorn passes its own name.
        /// </summary>
        public Cloud(string q = "Cloud_1") : base(false, Priority.Medium, Switch.On)
        {
            renderState = GetPrimaryService().LoadModel(q);
        }

        public override bool CanAcceptItem(TrackMap q)
        {
            return IsVisible();
        }

        public float GetScale()
        {
            return 1f;
        }
    }
}
