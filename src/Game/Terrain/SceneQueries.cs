using Contracts;
using Entities;
using Scripting;

namespace Game.Terrain
{
	public static class SceneQueries
	{
		/// <summary>
		/// The kind of the ground a node stands for: a world object's own kind, and for anything
		/// else the fallback.
		/// </summary>
		public static Kind ResolveKind(IMovable node, Kind fallback)
		{
			WorldObject ground = node as WorldObject;
			if (ground == null)
			{
				return fallback;
			}
			return ground.GetKind();
		}
	}
}
