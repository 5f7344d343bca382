/*
 * ORs two small values into the top four bits of a RenderFlags and keeps its existing bits, so
 * WithBits(0x5, 1, 2) gives 0x60000005.
 */
using Microsoft.Xna.Framework;

namespace Rendering
{
	public static class HandleExtensions
	{
		public static RenderFlags WithBits(this RenderFlags flags, int high, int low)
		{
			return (RenderFlags)(uint)(high << 30 | low << 28 | (int)(uint)flags);
		}

		public static RenderFlags WithKey(this RenderFlags flags, Gameplay.Worker worker)
		{
			return WithBits(flags, worker.GetToolIndex(), ((Scripting.Context)worker).Slots.GetOrDefault2(0, (Scripting.Context)worker));
		}
	}
}
