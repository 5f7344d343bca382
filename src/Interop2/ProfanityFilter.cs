/*
 * Masks text that matches any of a list of case-insensitive patterns, read one per line from a
 * file. Censor applies the patterns in file order, each one running over the text as already
 * masked by the earlier ones. Every non-whitespace char inside a match becomes '*', so length and
 * spacing are kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System;

namespace Interop2
{
    class ProfanityFilter
    {
        private readonly List<Regex> m_regexes;
        private readonly StringBuilder m_sb;

        public ProfanityFilter() : this("Content/profanity.regex")
        {
        }

        public ProfanityFilter(string regex_file)
        {
            m_sb = new StringBuilder(2048);
            // Every line becomes a pattern, including blank ones. A pattern that fails to parse
            // throws from the constructor.
            string[] regex_strings = File.ReadAllLines(regex_file);
            m_regexes = new List<Regex>(regex_strings.Length);
            for (int i = 0; i < regex_strings.Length; ++i)
            {
                Regex regex = new Regex(regex_strings[i], RegexOptions.IgnoreCase | RegexOptions.Compiled);

                m_regexes.Add(regex);
            }
        }

        public string Censor(string text)
        {
            // Null, empty and whitespace-only input is returned as it is.
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            for (int regexIdx = 0; regexIdx < m_regexes.Count; ++regexIdx)
            {
                var matches = m_regexes[regexIdx].Matches(text);
                if (matches.Count > 0)
                {
                    // One StringBuilder is reused across calls, so two threads must not call
                    // Censor on the same instance at once.
                    m_sb.Clear();
                    m_sb.Append(text);

                    for (int i = 0; i < matches.Count; ++i)
                    {
                        Match match = matches[i];

                        int max = match.Index + match.Length;
                        // Because masking keeps the length, match indexes stay valid. For example,
                        // with "oh bad day" and a match at index 3 of length 7, the result is "oh
                        // *** ***".
                        for (int j = match.Index; j < max; ++j)
                        {
                            if (!char.IsWhiteSpace(m_sb[j]))
                            {
                                m_sb[j] = '*';
                            }
                        }
                    }

                    text = m_sb.ToString();
                }
            }

            return text;
        }
    }
}
