/*
 * A pickaxe tool built like the axe: the Pickaxe_1 model, a Floor rest pose and a pickaxe pickup
 * sound after the base parent handling. Its base icon and warning labels are built from "Pickaxe"
 * with a countdown of 2.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Contracts;
using Game.Terrain;
using Scripting;

namespace Gameplay
{
	public class Rock : Tool
	{
		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public Rock()
			: base("Pickaxe", 2f)
		{
			renderState = GetPrimaryService().LoadModel("Pickaxe_1");
			restAnimation = AnimationData.Type.Floor;
			RenderState.Play(restAnimation);
		}

		/// <summary>
		/// Set once this pickaxe has mined a rock down.
		/// </summary>
		public bool hasMined;

		public override void Destroy()
		{
			base.Destroy();
		}

		protected override void OnParentAssigned(IMovable parent)
		{
			base.OnParentAssigned(parent);
			GetTertiaryService().PlaySoundByName("sfx_pickaxe_pickup", new Vector3?(WorldPosition), GetKind(), null);
		}
	}
}
