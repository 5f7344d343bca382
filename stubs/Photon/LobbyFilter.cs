// Part of the rooms service stand-in: evaluates the SQL-like lobby filter of a random join
// ("C0 < 4 AND C1 = 0 AND NOT (C2 = \"name\") AND (C3 = 0 OR C3 = 1)") against a room's
// lobby values C0..C3. Comparisons with an unknown column are false, as in SQL.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core
{
	internal sealed class LobbyFilter
	{
		private readonly List<string> tokens = new List<string>();
		private readonly Func<string, object> column;
		private int next;

		private LobbyFilter(string filter, Func<string, object> column)
		{
			this.column = column;
			int i = 0;
			while (i < filter.Length)
			{
				char c = filter[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '"' || c == '\'')
				{
					int start = i;
					i++;
					while (i < filter.Length && (filter[i] != c || (i + 1 < filter.Length && filter[i + 1] == c)))
					{
						i += filter[i] == c ? 2 : 1;
					}

					i++;
					this.tokens.Add(filter.Substring(start, Math.Min(i, filter.Length) - start));
				}
				else if (char.IsLetterOrDigit(c) || c == '_' || (c == '-' && i + 1 < filter.Length && char.IsDigit(filter[i + 1])))
				{
					int start = i;
					i++;
					while (i < filter.Length && (char.IsLetterOrDigit(filter[i]) || filter[i] == '_'))
					{
						i++;
					}

					this.tokens.Add(filter.Substring(start, i - start));
				}
				else if ((c == '<' || c == '>' || c == '!' || c == '=') && i + 1 < filter.Length && (filter[i + 1] == '=' || (c == '<' && filter[i + 1] == '>')))
				{
					this.tokens.Add(filter.Substring(i, 2));
					i += 2;
				}
				else
				{
					this.tokens.Add(c.ToString());
					i++;
				}
			}
		}

		/// <summary>An empty filter matches every room.</summary>
		public static bool Matches(string filter, Func<string, object> column)
		{
			if (string.IsNullOrWhiteSpace(filter))
			{
				return true;
			}

			LobbyFilter parser = new LobbyFilter(filter, column);
			bool result = parser.ParseOr();
			if (parser.next != parser.tokens.Count)
			{
				throw new FormatException("Unexpected '" + parser.tokens[parser.next] + "' in lobby filter: " + filter);
			}

			return result;
		}

		private string Peek()
		{
			return this.next < this.tokens.Count ? this.tokens[this.next] : null;
		}

		private string Take()
		{
			string token = this.Peek();
			if (token == null)
			{
				throw new FormatException("Lobby filter ends too early.");
			}

			this.next++;
			return token;
		}

		private bool IsKeyword(string word)
		{
			return string.Equals(this.Peek(), word, StringComparison.OrdinalIgnoreCase);
		}

		private bool ParseOr()
		{
			bool result = this.ParseAnd();
			while (this.IsKeyword("OR"))
			{
				this.next++;
				bool right = this.ParseAnd();
				result = result || right;
			}

			return result;
		}

		private bool ParseAnd()
		{
			bool result = this.ParseUnary();
			while (this.IsKeyword("AND"))
			{
				this.next++;
				bool right = this.ParseUnary();
				result = result && right;
			}

			return result;
		}

		private bool ParseUnary()
		{
			if (this.IsKeyword("NOT"))
			{
				this.next++;
				return !this.ParseUnary();
			}

			if (this.Peek() == "(")
			{
				this.next++;
				bool inner = this.ParseOr();
				if (this.Take() != ")")
				{
					throw new FormatException("Missing ')' in lobby filter.");
				}

				return inner;
			}

			object left = this.ParseOperand();
			string op = this.Take();
			object right = this.ParseOperand();
			if (left == null || right == null)
			{
				return false;
			}

			int order = left is long a && right is long b ? a.CompareTo(b) : string.CompareOrdinal(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture));
			switch (op)
			{
				case "=":
				case "==":
					return order == 0;
				case "<>":
				case "!=":
					return order != 0;
				case "<":
					return order < 0;
				case "<=":
					return order <= 0;
				case ">":
					return order > 0;
				case ">=":
					return order >= 0;
				default:
					throw new FormatException("Unknown operator '" + op + "' in lobby filter.");
			}
		}

		private object ParseOperand()
		{
			string token = this.Take();
			char first = token[0];
			if (first == '"' || first == '\'')
			{
				string quote = first.ToString();
				return token.Substring(1, token.Length - 2).Replace(quote + quote, quote);
			}

			long number;
			if (long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}

			object value = this.column(token);
			return value is int n ? (long)n : value;
		}
	}
}
