/*
 * Pairs a name with a list of sprite animations and reports one frame per animation: either the
 * frame at a given game time or the last frame. GetShapesAt and GetDefaultShapes refill one shared
 * list on every call, so a list returned earlier changes on the next call and must be copied if
 * kept. FlattenShapes builds a new list of every frame of every animation.
 */
using System.Collections.Generic;
using System.Linq;
using Contracts;
using Effects;
using Microsoft.Xna.Framework;
namespace Discord
{
	public class ShapeTimeline
	{
		public string Name()
		{
			return name;
		}

		public void Name(string value)
		{
			name = value;
		}

		public List<SpriteAnimation> Shapes()
		{
			return shapes;
		}

		public void Shapes(List<SpriteAnimation> value)
		{
			shapes = value;
		}

		public bool IsEmpty()
		{
			return Shapes() == null || Shapes().Count == 0;
		}

		private string name;

		private List<SpriteAnimation> shapes;

		private readonly List<Entry> currentShapes = new List<Entry>();

		public ShapeTimeline(string name, List<SpriteAnimation> exhaustPositions)
		{
			Name(name);
			Shapes(exhaustPositions);
		}

		public List<Entry> FlattenShapes()
		{
			var animations = Shapes();
			if (animations == null)
			{
				// A null animation list returns null here, not an empty list, unlike the two
				// time-based queries.
				return null;
			}
			return (from x in animations
			from y in x.GetFrames()
			select y).ToList<Entry>();
		}

		public List<Entry> GetShapesAt(GameTime gameTime)
		{
			currentShapes.Clear();
			if (IsEmpty())
			{
				return currentShapes;
			}
			var totalSeconds = gameTime.TotalGameTime.TotalSeconds;
			foreach (var animation in Shapes())
			{
				currentShapes.Add(animation.GetFrameByTime(totalSeconds));
			}
			return currentShapes;
		}

		public List<Entry> GetDefaultShapes()
		{
			currentShapes.Clear();
			if (IsEmpty())
			{
				return currentShapes;
			}
			foreach (var animation in Shapes())
			{
				currentShapes.Add(animation.GetLastFrame());
			}
			return currentShapes;
		}

		public Pair<string, List<SpriteAnimation>> ToTaggedValue()
		{
			return PairFactory.Create(Name(), Shapes());
		}
	}
}
