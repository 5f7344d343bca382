/*
 * Splits strings on one separator character or on any of a set. Flag options can attach the
 * separator to the end of the previous piece or the start of the next, and can drop empty pieces.
 * Both splitters walk the input once, collecting characters in a StringBuilder and flushing it as
 * a piece at each separator and once more at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Discord
{
	public static class StringSplitter
	{
		[Flags]
		public enum SplitOptions
		{
			None = 0,
			KeepSeparatorAtEnd = 1,
			KeepSeparatorAtStart = 2,
			RemoveEmptyEntries = 4
		}
		
		/// <summary>
		/// Cuts a string up into substrings, seperated by a given character
		/// </summary>
		/// <param name="input">the input string</param>
		/// <param name="seperator">the seperator character</param>
		/// <param name="options">options for handling the seperator character</param>
		/// <returns>a list of substrings</returns>
		public static List<string> SplitToList(string input, char seperator, StringSplitter.SplitOptions options = SplitOptions.None)
		{
		    var list = new List<string>();

		    var sb = new StringBuilder();
		    
		    for (var i = 0; i < input.Length; i++)
		    {
		        var c = input[i];
		        if (c != seperator)
		        {
		            sb.Append(c);
		            continue;
		        }

		        // With KeepSeparatorAtEnd, "a,b" gives "a," and "b". With KeepSeparatorAtStart it
		        // gives "a" and ",b". With both flags it gives "a," and ",b".
		        if (options.HasFlag(SplitOptions.KeepSeparatorAtEnd))
		            sb.Append(c);

		        var item = sb.ToString();
		        // Emptiness is checked after the separator is attached, so with KeepSeparatorAtEnd
		        // and RemoveEmptyEntries, ",," yields "," and ",".
		        if (!options.HasFlag(SplitOptions.RemoveEmptyEntries))
		            list.Add(item);
		        else if (item != string.Empty)
		            list.Add(item);
		        
		        sb.Clear();

		        if (options.HasFlag(SplitOptions.KeepSeparatorAtStart))
		            sb.Append(c);
		    }
		    
		    // The final piece is always flushed. With None, "a,b," ends in an empty string, and an
		    // empty input gives one empty string.
		    var item2 = sb.ToString();
		    if (!options.HasFlag(SplitOptions.RemoveEmptyEntries))
		        list.Add(item2);
		    else if (item2 != string.Empty)
		        list.Add(item2);
		    return list;
		}
		
		/// <summary>
		/// Cuts a string up into substrings, seperated by a given character
		/// </summary>
		/// <param name="input">the input string</param>
		/// <param name="seperator">the seperator character</param>
		/// <param name="options">options for handling the seperator character</param>
		/// <returns>an array of substrings</returns>
		public static string[] SplitToArray(string input, char seperator, StringSplitter.SplitOptions options = SplitOptions.None)
		{
			return SplitToList(input, seperator, options).ToArray();
		}
		
		public static List<string> SplitAnyToList(string input, char[] seperators, char[] seperatorsToKeep = null, StringSplitter.SplitOptions options = SplitOptions.None)
		{
			// The keep options need seperatorsToKeep. Without those options it may be null,
			// because HasFlag is tested before IsSeperator in each later check.
			if (options.HasFlag(SplitOptions.KeepSeparatorAtEnd) || options.HasFlag(SplitOptions.KeepSeparatorAtStart))
			{
				if (seperatorsToKeep == null)
				{
					throw new ArgumentNullException("separatorsToKeep", "AddToEnd or AddToStart Options require separatorsToKeep to be defined.");
				}
			}

			var list = new List<string>();

			var sb = new StringBuilder();

			for (var i = 0; i < input.Length; i++)
			{
				var c = input[i];
				if (!IsSeperator(c, seperators))
				{
					sb.Append(c);
					continue;
				}

				// Only separators also listed in seperatorsToKeep are attached to a piece; other
				// separators still split the input but are dropped.
				if (options.HasFlag(SplitOptions.KeepSeparatorAtEnd)&&IsSeperator(c,seperatorsToKeep))
				    sb.Append(c);

				var item = sb.ToString();
				if (!options.HasFlag(SplitOptions.RemoveEmptyEntries))
					list.Add(item);
				else if (item != string.Empty)
					list.Add(item);

				sb.Clear();

				if (options.HasFlag(SplitOptions.KeepSeparatorAtStart) && IsSeperator(c,seperatorsToKeep))
					sb.Append(c);
			}

			var item2 = sb.ToString();
			if (!options.HasFlag(SplitOptions.RemoveEmptyEntries))
				list.Add(item2);
			else if (item2 != string.Empty)
				list.Add(item2);
			return list;
		}

		public static string[] SplitAnyToArray(string input, char[] seperators, char[] seperatorsToKeep = null, StringSplitter.SplitOptions options = SplitOptions.None)
		{
			return SplitAnyToList(input, seperators, seperatorsToKeep, options).ToArray();
		}

		private static bool IsSeperator(char c, char[] seperatorCharacters)
		{
			var result = false;
			var array = seperatorCharacters;
			for (var i = 0; i < array.Length; i++)
			{
		        var c2 = array[i];
				if (c == c2)
				{
					result = true;
				}
			}
			return result;
		}
	}
}
