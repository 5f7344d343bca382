/*
 * Fence attachable that swaps between two models as its rotation step changes.
 */
using Components;
using Gameplay;

namespace Wagons
{
    public class Fence : AttachableItem
    {
        private const string FirstModel = "Fence_1";
        private const string SecondModel = "Fence_2";

        protected override void OnRotationChanged()
        {
            // All four "First" steps load Fence_1 and all four "Second" steps load Fence_2. Any
            // other value keeps the current model.
            switch (GetLayer())
            {
                case AttachableItem.RotationStep.Angle270First:
                case AttachableItem.RotationStep.Angle180First:
                case AttachableItem.RotationStep.Angle0First:
                case AttachableItem.RotationStep.Angle90First:
                    renderState = ((SceneObject)this).GetPrimaryService().LoadModel(FirstModel);
                    return;

                case AttachableItem.RotationStep.Angle270Second:
                case AttachableItem.RotationStep.Angle180Second:
                case AttachableItem.RotationStep.Angle0Second:
                case AttachableItem.RotationStep.Angle90Second:
                    renderState = ((SceneObject)this).GetPrimaryService().LoadModel(SecondModel);
                    return;
            }
        }

        /// <summary>
        /// Starts with the Fence_1 model and a 1 by 1 shape.
        /// </summary>
        public Fence() : base("Fence_1", 0f, 0.5f, 0.5f, new Profiles.Shape(1f, 1f, 0f, 0f))
        {
        }
    }
}
