/*
 * Builds a line-based text dump of track map tiles into a StringBuilder. AppendGridDump writes the
 * grid size and then one record per cell, column by column and rows 0 to 19 within each column,
 * with AppendContents naming the kind of a node's first child and adding extra lines for some
 * kinds. AppendTypeSummary writes one tile's category name and then its contents or type-specific
 * fields. Records are enum member names written with ToString, so renaming a member changes the
 * dump text.
 */
using System.Linq;
using System.Text;
using Entities;
using Game.Terrain;
using Gameplay;
using Presentation;
using Screens;

namespace Scripting
{
	internal static class DebugDumper
	{
		public static void AppendTypeSummary(WorldObject tile, StringBuilder builder)
		{
			// Checks run in order and the first matching type decides the output; a tile matching
			// none of them appends nothing.
			if (tile is BlockObject)
			{
				builder.AppendLine(DebugDumper.DumpCategory.Marker.ToString());
				return;
			}
			if (tile is CraterTile)
			{
				builder.AppendLine(DebugDumper.DumpCategory.MarkerBridge.ToString());
				BridgeSupport bridge = tile.FindChild<BridgeSupport>();
				builder.AppendLine(string.Format("bridge:{0}", bridge != null));
				// A crater tile without a BridgeSupport child writes only two lines; with one, the
				// support's contents follow.
				if (bridge != null)
				{
					DebugDumper.AppendContents(bridge, builder);
					return;
				}
			}
			else
			{
				if (tile is TerrainTile)
				{
					builder.AppendLine(DebugDumper.DumpCategory.PanelAlt.ToString());
					DebugDumper.AppendContents(tile, builder);
					return;
				}
				if (tile is Game.Terrain.Rock)
				{
					builder.AppendLine(DebugDumper.DumpCategory.Group.ToString());
					DebugDumper.AppendContents(tile, builder);
					return;
				}
				if (tile is Plant)
				{
					builder.AppendLine(DebugDumper.DumpCategory.GroupAlt.ToString());
					DebugDumper.AppendContents(tile, builder);
					return;
				}
				if (tile is Game.Terrain.HardRock)
				{
					builder.AppendLine(DebugDumper.DumpCategory.Panel.ToString());
					// The height line shows what EnsureOccupant returns; the outer Format has no
					// arguments and passes the inner text through.
					builder.AppendLine(string.Format(string.Format("height:{0}", (tile as Game.Terrain.HardRock).EnsureOccupant()), new object[0]));
					return;
				}
			}
		}

		public static void AppendGridDump(TrackMap map, StringBuilder builder)
		{
			// Width runs from the first part's OffsetX to the last part's right edge, e.g. parts
			// at 0 with width 10 and at 10 with width 15 give 25; with no parts First and Last
			// throw.
			int end = (from w in map.GetMapParts()
			select w.OffsetX + w.GetWidth()).Last<int>();
			int start = (from w in map.GetMapParts()
			select w.OffsetX).First<int>();
			int width = end - start;
			int height = 20;
			builder.AppendLine(string.Format("{0}x{1}", width, height));
			for (int column = 0; column < width; column++)
			{
				for (int row = 0; row < height; row++)
				{
					// Cells are addressed by absolute column, start plus the loop column, over a
					// fixed height of 20.
					DebugDumper.AppendContents(map.GetTileAtCell(column + start, row), builder);
				}
			}
		}

		private static void AppendContents(SceneNode node, StringBuilder builder)
		{
			// Only the first child picks the kind; count is the total number of children and is
			// printed only for MaterialBlock and TrackPiece.
			IMovable first = node.Children.FirstOrDefault<IMovable>();
			int count = node.Children.Count<IMovable>();
			if (first == null)
			{
				builder.AppendLine(DebugDumper.DumpNodeKind.Unknown.ToString());
				return;
			}
			if (first is MaterialBlock)
			{
				if ((first as MaterialBlock).GetKind() == MaterialBlock.MaterialKind.Stone)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Ordered.ToString());
				}
				else
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Unordered.ToString());
				}
				builder.AppendLine(string.Format("count:{0}", count));
				return;
			}
			// A Tool that is none of the three listed subtypes is written as Unknown.
			if (first is Tool)
			{
				if (first is Breakable)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Bag.ToString());
					return;
				}
				if (first is Gameplay.Rock)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Sequence.ToString());
					return;
				}
				if (first is Barrel)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Plain.ToString());
					return;
				}
				builder.AppendLine(DebugDumper.DumpNodeKind.Unknown.ToString());
				return;
			}
			else
			{
				if (first is TrackPiece)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Oriented.ToString());
					builder.AppendLine(string.Format("count:{0}", count));
					// Orientation and the IsDisabled flag, written under the label added, appear
					// only when the node has exactly one child.
					if (count == 1)
					{
						TrackPiece track = first as TrackPiece;
						builder.AppendLine(string.Format("orient:{0}:{1}", track.StartDirection, track.EndDirection));
						builder.AppendLine(string.Format("added:{0}", track.IsDisabled));
					}
					return;
				}
				if (first is PropertyState)
				{
					PropertyState state = first as PropertyState;
					builder.AppendLine(DebugDumper.DumpNodeKind.Aligned.ToString());
					// Stage and origin fold into one number as stage plus origin times two, so
					// stage 1 with origin 1 gives 3.
					int value = (int)state.GetGrowthStage() + (int)state.GetTreeOrigin() * 2;
					builder.AppendLine(value.ToString());
					return;
				}
				if (first is ObjectProperty)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Leaf.ToString());
					return;
				}
				if (first is ParamSetting || first is GrassTile2)
				{
					builder.AppendLine(DebugDumper.DumpNodeKind.Node.ToString());
					return;
				}
				builder.AppendLine(DebugDumper.DumpNodeKind.Unknown.ToString());
				return;
			}
		}

		private enum DumpCategory
		{
			Marker,
			MarkerBridge,
			Panel,
			PanelAlt,
			Group,
			GroupAlt
		}

		private enum DumpNodeKind
		{
			Unknown,
			Plain,
			Sequence,
			Bag,
			Unordered,
			Ordered,
			Oriented,
			Aligned,
			Leaf,
			Node
		}
	}
}
