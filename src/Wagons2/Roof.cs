/*
 * Roof attachable whose model depends on both its layer and a two-value style.
 */
using Components;
using Contracts;
using Gameplay;
using Statistics;

namespace Wagons2
{
    public class Roof : AttachableItem, IT
    {
        public enum RoofStyle
        {
            Primary,
            Secondary
        }

        private Roof.RoofStyle style;

        [System.Runtime.CompilerServices.SpecialName]
        public Roof.RoofStyle GetWorldPosition()
        {
            return this.style;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStyle(Roof.RoofStyle q)
        {
            this.style = q;
            // Reruns the model choice so the new style takes effect at once.
            this.OnInitialize();
        }

        public Roof() : base("Roof_2", 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }

        protected override void OnInitialize()
        {
            string text = string.Empty;

            // Only Option1, 3 and other default layers respect the style, choosing Roof_2 or
            // Roof_3. Option2, 4 and 5 always load Roof_1.
            switch (((SceneObject)this).GetLayer())
            {
                case Kind.Option1:
                case Kind.Option3:
                default:
                    text = ((this.style == Roof.RoofStyle.Primary) ? "Roof_2" : "Roof_3");
                    break;
                case Kind.Option2:
                case Kind.Option4:
                case Kind.Option5:
                    text = "Roof_1";
                    break;
            }

            renderState = ((SceneObject)this).GetPrimaryService().LoadModel(text);
        }
    }
}
