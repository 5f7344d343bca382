/*
 * Balcony attachable with a depth scale of 0 whose model depends on its layer.
 */
using Components;
using Contracts;
using Gameplay;
using Statistics;

namespace Wagons2
{
    public class Balcony : AttachableItem, IT
    {
        [System.Runtime.CompilerServices.SpecialName]
        public override float DepthScale
        {
            get { return 0f; }
        }

        public Balcony() : base("Balcony_2", 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }

        protected override void OnInitialize()
        {
            string text = string.Empty;

            // Option2, 4 and 5 load Balcony_1. Option1, 3 and any other layer load Balcony_2, the
            // model the constructor names.
            switch (((SceneObject)this).GetLayer())
            {
                case Kind.Option1:
                case Kind.Option3:
                default:
                    text = "Balcony_2";
                    break;
                case Kind.Option2:
                case Kind.Option4:
                case Kind.Option5:
                    text = "Balcony_1";
                    break;
            }

            renderState = ((SceneObject)this).GetPrimaryService().LoadModel(text);
        }
    }
}
