using Microsoft.Xna.Framework;

namespace App.Contracts
{
	/// <summary>
	/// An axis-aligned rectangle on the ground plane, used to ask which entities lie in an area.
	/// </summary>
	public struct AreaQuery
	{
		public Vector2 Min;

		public Vector2 Max;

		public AreaQuery(Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}

		/// <summary>
		/// A width by height rectangle centred on center.
		/// </summary>
		public AreaQuery(Vector2 center, float width, float height)
		{
			Min = Vector2.Zero;
			Max = Vector2.Zero;
			Set(center, width, height);
		}

		public void Set(Vector2 center, float width, float height)
		{
			Vector2 half = new Vector2(width / 2f, height / 2f);
			Min = center - half;
			Max = center + half;
		}

		/// <summary>
		/// Grows this rectangle to also cover other.
		/// </summary>
		public void Include(ref AreaQuery other)
		{
			Min = Vector2.Min(Min, other.Min);
			Max = Vector2.Max(Max, other.Max);
		}

		/// <summary>
		/// Moves each side outward, x on the left and right, y on the bottom and top.
		/// </summary>
		public void Expand(float x, float y)
		{
			Min -= new Vector2(x, y);
			Max += new Vector2(x, y);
		}
	}
}
