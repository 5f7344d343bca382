/*
 * Floor attachable that chooses between two floor models by layer, starting from Floor_4.
 */
using Components;
using Contracts;
using Gameplay;
using Statistics;

namespace Wagons2
{
    public class FloorFour : AttachableItem, IT
    {
        public FloorFour() : base("Floor_4", 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }

        protected override void OnInitialize()
        {
            string text = string.Empty;

            // Option2, 4 and 5 load Floor_2; Option1, 3 and any other layer load Floor_4.
            switch (((SceneObject)this).GetLayer())
            {
                case Kind.Option1:
                case Kind.Option3:
                default:
                    text = "Floor_4";
                    break;
                case Kind.Option2:
                case Kind.Option4:
                case Kind.Option5:
                    text = "Floor_2";
                    break;
            }

            renderState = ((SceneObject)this).GetPrimaryService().LoadModel(text);
        }
    }
}
