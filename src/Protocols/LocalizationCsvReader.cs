/*
 * Parses a localization CSV into per-language string tables. The stream is read fully as UTF-8,
 * carriage returns are dropped and the first two lines are skipped. A character scanner then
 * tracks quoting and backslash escapes and cuts fields at commas and newlines. Each field goes to
 * ParseColumn, which turns column 1 into the string id and columns 2 to 19 into the languages at
 * index 0 to 17. A row whose id does not parse, or one with extra columns, is abandoned at its
 * next newline.
 */
namespace Protocols {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class LocalizationCsvReader {
        private const int ColumnsToSkip = 1; // skip comments
        private const int LinesToSkip   = 2; // skip comments, readme and header
        private const int LanguageCount = 18;

        public static Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>>
        ReadLocalizationTable(Stream stream) {
            var result = new Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>>();

            // Every enum language gets an empty table first, so languages missing from the file
            // still appear in the result.
            foreach (var lang in Enum.GetValues(typeof(Strings.LanguageID)).Cast<Strings.LanguageID>().OrderBy(l => (ushort)l).ToArray()) {
                result[lang] = new Dictionary<Strings.Instance, string>();
            }

            string text  = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            var    beg   = 0;

            text = text.Replace("\r", "");

            for (int i = 0; i < LinesToSkip; i++) {
                beg = text.IndexOf("\n", beg) + 1;
            }

            int column = 0;

            var depth = ParseState.Normal;

            bool lineCompleted = false;

            var currentId = Strings.Instance.Accept;

            // Column 0 is the comment and is ignored, and column 1 parses into currentId. Column 2
            // writes language 0 and column 19 writes language 17. Column 20 returns false, so the
            // rest of that line is dropped.
            bool ParseColumn(int index, string content) {
                index -= ColumnsToSkip;

                if (index < 0) {
                    return true;
                }

                index--;

                if (index == -1) {
                    // Spaces are removed before parsing. An unparsed id also resets currentId to
                    // the default.
                    if (!Enum.TryParse(content.Replace(" ", ""), out currentId)) {
                        // terminating
                        return false;
                    }
                } else if (index < LanguageCount) {
                    // The language is the raw index cast to the enum. An index with no matching
                    // enum value was never added to result, so indexing it throws
                    // KeyNotFoundException.
                    result[(Strings.LanguageID)index][currentId] = content;
                } else {
                    return false;
                }

                return true;
            }


            // The trailing newline makes the last field end like any other, even when the file has
            // no final line break.
            text = text + "\n";

            for (int i = beg; i < text.Length; i++) {
                // Handle the case of quoted fields
                if (depth == ParseState.Normal) {
                    switch (text[i]) {
                    // beg moves past the opening quote, so the field text starts inside the
                    // quotes.
                    case '\"': {
                        beg   = i + 1;
                        depth = ParseState.InQuotes;
                        break;
                    }

                    // Skipping the next character lets an escaped comma or newline stay inside the
                    // field. Regex.Unescape later resolves the escape.
                    case '\\': {
                        // skip next Character
                        i++;
                        continue;
                    }

                    case '\n':
                    case ',': {
                        lineCompleted = true;
                        break;
                    }
                    }
                } else {
                    if (text[i] == '"') {
                        // A doubled quote stays in the text for now and becomes a single quote
                        // when the field is cut.
                        if (i < text.Length - 1 &&
                            text[i + 1] == '"') {
                            // Keep unescaping...
                            i++;
                        } else {
                            depth = ParseState.Normal;
                        }
                    } else if (text[i] == '\\') {
                        // skip next Character
                        i++;
                    }
                }

                // End of field
                if (!lineCompleted)
                    continue;

                lineCompleted = false;

                var end = i;

                // Trims the closing quote of a quoted field before cutting it.
                if (i > beg && text[i - 1] == '"') {
                    end--;
                }
                var  str   = text.Substring(beg, end - beg).Replace("\"\"", "\"");
                     str   = Regex.Unescape(str);

                beg = i + 1;

                // On failure the scan jumps to the row's newline, then continues from the next row
                // at column 0. Without a further newline the parse stops.
                if (!ParseColumn(column, str)) {
                    var newLineIndex = text.IndexOf('\n', i);

                    // terminating
                    if (newLineIndex > 0) {
                        i      = newLineIndex;
                        lineCompleted = false;
                        beg    = i + 1;
                        column = 0;
                        continue;
                    }

                    break;
                }

                column++;

                if (text[i] == '\n') {
                    column = 0;
                }
            }

            return result;
        }

        private enum ParseState {
            Normal,
            InQuotes
        }
    }
}
