/*
 * Tokenizes JSON text in one pass into a flat list of nodes, each holding its kind, a character
 * span, a child count and the index of its parent node. Parse moves the public Position cursor
 * through the text, opening a node on [ or {, closing the innermost open container of the same
 * kind on ] or }, and handing strings and bare tokens to ParseString and ParseLiteral. ParentIndex
 * tracks the current parent, and a colon makes the key just added the parent of its value until a
 * comma returns to the enclosing container. Position, NodeCount, ParentIndex and the node list
 * persist between calls, so parsing can resume once more text is available.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Scripting
{
	public class JsonParser
	{
		/// <summary>
		/// A fresh parser starts at character 0 with no nodes and no open parent, marked by -1.
		/// </summary>
		public JsonParser()
		{
			this.Position = 0;
			this.NodeCount = 0;
			this.ParentIndex = -1;
		}

		/// <summary>
		/// Nodes are appended in order, so right after allocation a node's list index is NodeCount
		/// minus one; -1 in Start, End and ParentNodeIndex means unset.
		/// </summary>
		private JsonParser.JsonNode AllocateNode(List<JsonParser.JsonNode> nodes)
		{
			this.NodeCount++;
			JsonParser.JsonNode node = new JsonParser.JsonNode();
			node.Start = (node.End = -1);
			node.ChildCount = 0;
			node.ParentNodeIndex = -1;
			nodes.Add(node);
			return node;
		}

		private void FillNode(JsonParser.JsonNode node, JsonParser.JsonTokenKind kind, int start, int end)
		{
			node.Kind = kind;
			node.Start = start;
			node.End = end;
			node.ChildCount = 0;
		}

		/// <summary>
		/// Scans an unquoted token up to whitespace, a comma, a closing bracket, a NUL or the end
		/// of text; a control or non-ASCII character rejects it with Position restored. The node
		/// spans [start, Position) and Position is left on its last character because Parse
		/// advances it once more, so "12," read from 0 spans 0 to 2 and leaves Position at 1.
		/// </summary>
		private JsonParser.ParseResult ParseLiteral(string json, List<JsonParser.JsonNode> nodes)
		{
			int start = this.Position;
			while (this.Position < json.Length && json[this.Position] != '\0')
			{
				char c = json[this.Position];
				if (c == '\t' || c == '\n' || c == '\r' || c == ' ' || c == ',' || c == ']' || c == '}')
				{
					break;
				}
				if (c < ' ' || c >= '\u007f')
				{
					this.Position = start;
					return JsonParser.ParseResult.Invalid;
				}
				this.Position++;
			}
			if (nodes == null)
			{
				this.Position--;
				return (JsonParser.ParseResult)0;
			}
			JsonParser.JsonNode node = this.AllocateNode(nodes);
			if (node == null)
			{
				this.Position = start;
				return JsonParser.ParseResult.NodesExhausted;
			}
			this.FillNode(node, JsonParser.JsonTokenKind.Literal, start, this.Position);
			node.ParentNodeIndex = this.ParentIndex;
			this.Position--;
			return (JsonParser.ParseResult)0;
		}

		private JsonParser.ParseResult ParseString(string json, List<JsonParser.JsonNode> nodes)
		{
			int start = this.Position;
			this.Position++;
			while (this.Position < json.Length && json[this.Position] != '\0')
			{
				char c = json[this.Position];
				if (c == '"')
				{
					if (nodes == null)
					{
						return (JsonParser.ParseResult)0;
					}
					JsonParser.JsonNode node = this.AllocateNode(nodes);
					if (node == null)
					{
						this.Position = start;
						return JsonParser.ParseResult.NodesExhausted;
					}
					this.FillNode(node, JsonParser.JsonTokenKind.String, start + 1, this.Position);
					node.ParentNodeIndex = this.ParentIndex;
					return (JsonParser.ParseResult)0;
				}
				if (c == '\\' && this.Position + 1 < json.Length)
				{
					this.Position++;
					switch (json[this.Position])
					{
					case '"':
					case '/':
					case '\\':
					case 'b':
					case 'f':
					case 'n':
					case 'r':
					case 't':
						break;
					case 'u':
						this.Position++;
						for (int i = 0; i < 4 && this.Position < json.Length && json[this.Position] != '\0'; i++)
						{
							char digit = json[this.Position];
							if ((digit < '0' || digit > '9') && (digit < 'A' || digit > 'F') && (digit < 'a' || digit > 'f'))
							{
								this.Position = start;
								return JsonParser.ParseResult.Invalid;
							}
							this.Position++;
						}
						// Steps back onto the last hex digit because the loop's own increment
						// follows.
						this.Position--;
						break;
					default:
						this.Position = start;
						return JsonParser.ParseResult.Invalid;
					}
				}
				this.Position++;
			}
			this.Position = start;
			return JsonParser.ParseResult.Incomplete;
		}

		/// <summary>
		/// The same SavedNodes list is returned on every call and keeps earlier nodes; entries
		/// beyond NodeCount, which a caller may have lowered, are dropped first.
		/// </summary>
		public JsonParser.ParseResult Parse(string json, out List<JsonParser.JsonNode> nodes)
		{
			if (this.SavedNodes == null)
			{
				this.SavedNodes = new List<JsonParser.JsonNode>();
			}
			if (this.SavedNodes.Count > this.NodeCount)
			{
				this.SavedNodes.RemoveRange(this.NodeCount, this.SavedNodes.Count - this.NodeCount);
			}
			nodes = this.SavedNodes;
			int count = this.NodeCount;
			while (this.Position < json.Length && json[this.Position] != '\0')
			{
				char c = json[this.Position];
				switch (c)
				{
				case '[':
				case '{':
				{
					count++;
					if (nodes == null)
					{
						break;
					}
					JsonParser.JsonNode node = this.AllocateNode(nodes);
					if (node == null)
					{
						return JsonParser.ParseResult.NodesExhausted;
					}
					if (this.ParentIndex != -1)
					{
						nodes[this.ParentIndex].ChildCount++;
						node.ParentNodeIndex = this.ParentIndex;
					}
					node.Kind = ((c == '{') ? JsonParser.JsonTokenKind.Object : JsonParser.JsonTokenKind.Array);
					node.Start = this.Position;
					// The new container becomes the parent of the tokens that follow.
					this.ParentIndex = this.NodeCount - 1;
					break;
				}
				case ']':
				case '}':
				{
					if (nodes == null)
					{
						break;
					}
					JsonParser.JsonTokenKind kind = (c == '}') ? JsonParser.JsonTokenKind.Object : JsonParser.JsonTokenKind.Array;
					if (this.NodeCount < 1)
					{
						return JsonParser.ParseResult.Invalid;
					}
					// Walks from the newest node up the parent chain to the innermost container
					// still open (Start set, End unset); its kind must match the bracket, so "[}"
					// is Invalid. End is set one past the bracket and that container's parent
					// becomes current again.
					JsonParser.JsonNode node = nodes[this.NodeCount - 1];
					while (true)
					{
						if (node.Start != -1 && node.End == -1)
						{
							if (node.Kind != kind)
							{
								return JsonParser.ParseResult.Invalid;
							}
							node.End = this.Position + 1;
							this.ParentIndex = node.ParentNodeIndex;
							break;
						}
						if (node.ParentNodeIndex == -1)
						{
							if (node.Kind == kind && this.ParentIndex != -1)
							{
								break;
							}
							return JsonParser.ParseResult.Invalid;
						}
						node = nodes[node.ParentNodeIndex];
					}
					break;
				}
				case '"':
				{
					JsonParser.ParseResult result = this.ParseString(json, nodes);
					// Errors are negative and are returned at once, with Position on the string's
					// opening quote.
					if ((int)result < 0)
					{
						return result;
					}
					count++;
					if (this.ParentIndex != -1 && nodes != null)
					{
						nodes[this.ParentIndex].ChildCount++;
					}
					break;
				}
				case ':':
					// The key, being the last node added, becomes the parent, so the following
					// value counts as the key's child.
					this.ParentIndex = this.NodeCount - 1;
					break;
				case ',':
					// After a key's value, the comma moves the parent from that key back to its
					// object; when the parent is already an array or object it stays.
					if (nodes != null && this.ParentIndex != -1 && nodes[this.ParentIndex].Kind != JsonParser.JsonTokenKind.Array && nodes[this.ParentIndex].Kind != JsonParser.JsonTokenKind.Object)
					{
						this.ParentIndex = nodes[this.ParentIndex].ParentNodeIndex;
					}
					break;
				case '\t':
				case '\n':
				case '\r':
				case ' ':
					break;
				default:
				{
					JsonParser.ParseResult result = this.ParseLiteral(json, nodes);
					if ((int)result < 0)
					{
						return result;
					}
					count++;
					if (this.ParentIndex != -1 && nodes != null)
					{
						nodes[this.ParentIndex].ChildCount++;
					}
					break;
				}
				}
				this.Position++;
			}
			if (nodes != null)
			{
				// Any container still lacking an End makes the result Incomplete even though all
				// text was consumed.
				for (int i = this.NodeCount - 1; i >= 0; i--)
				{
					if (nodes[i].Start != -1 && nodes[i].End == -1)
					{
						return JsonParser.ParseResult.Incomplete;
					}
				}
			}
			// count began at NodeCount, so on success the value totals the tokens of earlier calls
			// too.
			return (JsonParser.ParseResult)count;
		}

		public int Position;

		public int NodeCount;

		public int ParentIndex;

		private List<JsonParser.JsonNode> SavedNodes;

		/// <summary>
		/// Error codes are negative, so any non-negative result is a token count.
		/// </summary>
		public enum ParseResult
		{
			NodesExhausted = -1,
			Invalid = -2,
			Incomplete = -3
		}

		public enum JsonTokenKind
		{
			None,
			Object,
			Array,
			String,
			Literal
		}

		public class JsonNode
		{
			public string GetText(string json)
			{
				if (this.Kind == JsonParser.JsonTokenKind.String)
				{
					return JsonParser.JsonNode.Unescape(json.Substring(this.Start, this.End - this.Start));
				}
				return json.Substring(this.Start, this.End - this.Start);
			}

			private static string Unescape(string text)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					switch (c)
					{
					case '\0':
					case '\n':
					case '\r':
						return null;
					case '\\':
						i++;
						c = text[i];
						switch (c)
						{
						case 'b':
							stringBuilder.Append('\b');
							continue;
						case 't':
							stringBuilder.Append('\t');
							continue;
						case 'n':
							stringBuilder.Append('\n');
							continue;
						case 'f':
							stringBuilder.Append('\f');
							continue;
						case 'r':
							stringBuilder.Append('\r');
							continue;
						case 'u':
							i++;
							stringBuilder.Append((char)ushort.Parse(text.Substring(i, 4), NumberStyles.HexNumber));
							i += 3;
							continue;
						case 'x':
							i++;
							stringBuilder.Append((char)ushort.Parse(text.Substring(i, 2), NumberStyles.HexNumber));
							i += 1;
							continue;
						default:
							stringBuilder.Append(c);
							continue;
						}
					}
					stringBuilder.Append(c);
				}
				return stringBuilder.ToString();
			}

			public JsonParser.JsonTokenKind Kind;

			public int Start;

			public int End;

			public int ChildCount;

			/// <summary>
			/// Index in the node list of the enclosing container or key, or -1 for a top-level
			/// token.
			/// </summary>
			public int ParentNodeIndex;
		}
	}
}
