using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Contracts;
using Core;
using Microsoft.Xna.Framework;
namespace Discord
{
	public class GraphvizExporter
	{
		public class GraphNode
		{
			/// <summary>
			/// -1 marks the hash as not yet computed. Once set, the hash is reused, so later
			/// changes to the colours, label or shape are not reflected in it.
			/// </summary>
			public int CachedHash = -1;

			public string BorderColor = "black";

			public string FillColor = "white";

			public string Label = "";

			public string Id = "";

			public string Shape = "square";

			public Vector2 Position = new Vector2(0f, 0f);

			public List<GraphvizExporter.GraphEdge> Edges = new List<GraphvizExporter.GraphEdge>();

			public GraphNode(string xmlNodeName) {
	            Id = xmlNodeName;
	        }

			public int ComputeHash() {
	            if (CachedHash != -1)
	                return CachedHash;
	            var n = BorderColor.GetHashCode();
	            var n1 = FillColor.GetHashCode();
	            var n2 = Label.GetHashCode();
	            var n3 = Shape.GetHashCode();
	            // Id and Position are left out of the hash, so nodes that differ only there share
	            // one style block.
	            return CachedHash = HashCombiner.Combine(HashCombiner.Combine(n,n1),HashCombiner.Combine(n2,n3)) ;
	        }
		}

		public class GraphEdge
		{
			public string EdgeColor = "black";

			public string EdgeLabel = "edge";

			public string TargetId = "";

			public GraphEdge(string xmlNodeName) {
	            TargetId = xmlNodeName;
	        }
		}

		public static string ToDotString(IEnumerable<GraphvizExporter.GraphNode> nodeList, bool pushToClipboard = true)
		{
			var stringBuilder = new StringBuilder("");
			stringBuilder.AppendLine("digraph g{");
			var num = -1;
			stringBuilder.AppendLine(string.Format("node[style=filled]"));
			stringBuilder.AppendLine(string.Format("edge[label=eedge color=black]"));
			// Sorting puts equal hashes next to each other. num holds the previous node's hash, so
			// the style line is written only when the hash changes.
			foreach (var node in nodeList.OrderBy(x => x.ComputeHash()))
			{
				if (num != node.ComputeHash())
				{
					stringBuilder.AppendLine(string.Format("node[label=\"{1}\" color=\"{2}\" shape={6} fillcolor=\"{3}\"]", node.Id, node.Label, node.BorderColor, node.FillColor, node.Position.X.ToString(CultureInfo.InvariantCulture), node.Position.Y.ToString(CultureInfo.InvariantCulture), node.Shape));
				}
				num = node.ComputeHash();
				// The trailing ! in pos pins the node at that position. Invariant culture keeps
				// '.' as the decimal separator.
				stringBuilder.AppendLine(string.Format("{0}[pos=\"{4},{5}!\"]", node.Id, node.Label, node.BorderColor, node.FillColor, node.Position.X.ToString(CultureInfo.InvariantCulture), node.Position.Y.ToString(CultureInfo.InvariantCulture), node.Shape));
				foreach (var edge in node.Edges)
				{
					if (node.Label != "edge" || node.BorderColor != "black")
					{
						stringBuilder.AppendLine(string.Format("{0}->{1}[label=\"{2}\" color=\"{3}\"]", node.Id, edge.TargetId, edge.EdgeLabel, edge.EdgeColor));
					}
					else
					{
						stringBuilder.AppendLine(string.Format("{0}->{1}", node.Id, edge.TargetId, edge.EdgeLabel, edge.EdgeColor));
					}
				}
			}
			stringBuilder.AppendLine("}");
			if (pushToClipboard)
			{
				// With pushToClipboard set, the text goes to SetClipboardText and the caller gets
				// an empty string instead.
				Statistics.GameApp.Telemetry.SetClipboardText(stringBuilder.ToString());
				return "";
			}
			return stringBuilder.ToString();
		}

		public static string ToDotGrid(Func<int, int, GraphvizExporter.GraphNode> nodeCreator, int width, int height, bool pushToClipboard = true)
		{
			var list = new List<GraphvizExporter.GraphNode>();
			for (var i = 0; i < width; i++)
			{
				for (var j = 0; j < height; j++)
				{
					var node = nodeCreator(i, j);
					// Column i and row j become the node's position, overwriting whatever
					// nodeCreator set.
					node.Position = new Vector2((float)i, (float)j);
					list.Add(node);
				}
			}
			return GraphvizExporter.ToDotString(list, pushToClipboard);
		}
	}
}
