/*
 * Floor attachable that chooses between two floor models by layer, starting from Floor_3.
 */
namespace Wagons2
{
    using Components;
    using Contracts;
    using Gameplay;
    using Statistics;
    public class FloorThree : AttachableItem, IT
    {
        public FloorThree() : base(("Floor_3"), 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }
        protected override void OnInitialize()
        {
            string text = string.Empty;

            // Option2, 4 and 5 load Floor_1; Option1, 3 and any other layer load Floor_3.
            switch (((SceneObject)this).GetLayer())
            {
                case Kind.Option1:
                case Kind.Option3:
                default:
                    text = "Floor_3";
                    break;
                case Kind.Option2:
                case Kind.Option4:
                case Kind.Option5:
                    text = "Floor_1";
                    break;
            }

            renderState = ((SceneObject)this).GetPrimaryService().LoadModel(text);
        }
    }
}
