using Microsoft.Xna.Framework;

namespace App.Contracts
{
	/// <summary>
	/// An axis-aligned rectangle on the ground plane, used to ask which entities lie in an area.
	/// </summary>
	public struct AreaQuery
	{
		public Vector2 LowerBound;

		public Vector2 UpperBound;

		public AreaQuery(Vector2 min, Vector2 max)
		{
			LowerBound = min;
			UpperBound = max;
		}

		/// <summary>
		/// A width by height rectangle centred on center.
		/// </summary>
		public AreaQuery(Vector2 center, float width, float height)
		{
			LowerBound = center - new Vector2(width / 2f, height / 2f);
			UpperBound = center + new Vector2(width / 2f, height / 2f);
		}
	}
}
