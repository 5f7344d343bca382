/*
 * An axe tool: it loads the Axe_1 model, uses Floor as its rest pose and adds an axe pickup sound
 * after the base parent handling. Its icon and warning labels come from the base class, built from
 * "Axe", with a countdown of 2.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Game.Terrain;
using Scripting;

namespace Gameplay
{
    public class Barrel : Tool
    {
        public override void Serialize(ref LqBuffer buffer)
        {
            // Pushes only the base sync fields, in the same order as Rock.
            buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
        }

        public Barrel() : base("Axe", 2f)
        {
            this.renderState = GetPrimaryService().LoadModel("Axe_1");
            this.restAnimation = AnimationData.Type.Floor;
            this.RenderState.Play(this.restAnimation);
        }

        /// <summary>
        /// Set once this axe has felled a tree.
        /// </summary>
        public bool hasFelled;

        public override void Destroy()
        {
            base.Destroy();
        }

        protected override void OnParentAssigned(IMovable parent)
        {
            base.OnParentAssigned(parent);
            GetTertiaryService().PlaySoundByName("sfx_axe_pickup", new Vector3?(this.WorldPosition), GetKind(), null);
        }
    }
}
