/*
 * String helpers: random lowercase strings, a/an article prefixes, capitalising words and
 * sentences, joining sequences with optional smart spacing or a final conjunction, and spelling
 * out small numbers exactly or approximately. Reporter collects rows of cells and renders them as
 * a fixed-width text table. SideBySide merges several reporters into one by matching the first
 * cell of each row. Encode and Decode are a reversible pair of byte-XOR plus Base64 transforms.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using UnityEngine;

public static class StringUtilities
{
    private static System.Random suRNG = new System.Random();

    #region Random string
    public static string GenerateRandomString(int length)
    {
        StringBuilder builder = new StringBuilder();

        // Next('A', 'Z' + 1) yields the letters A to Z inclusive; the final ToLower makes the
        // result lowercase, and length 0 gives "".
        for (int i = 0; i < length; ++i)
            builder.Append((char)suRNG.Next('A', 'Z' + 1));

        return builder.ToString().ToLower();
    }
    #endregion

    #region Indefinite articles
    private static char[] vowels = new char[] { 'a', 'e', 'i', 'o', 'u' };
    public static string AorAn(this string word)
    {
        if (word != null && word.Length > 0)
        {
            // Only the lowercased first letter is tested against the five vowel letters; null or
            // empty input returns "".
            if (vowels.Contains(word.ToLower()[0]))
                return "an " + word;

            return "a " + word;
        }

        return "";
    }
    #endregion

    #region Change string case
    public static string StringToTitleCase(this string word)
    {
        if (String.IsNullOrEmpty(word))
            throw new System.Exception("Cannot convert null or zero-length string to proper case.");

        // Only the first character is uppercased and the rest is kept as is, so "hELLO" becomes
        // "HELLO"; null or empty input throws.
        string properCaseWord = word.Substring(0, 1).ToUpper();

        if (word.Length > 1)
            properCaseWord += word.Substring(1);

        return properCaseWord;
    }

    public static string SentenceToTitleCase(this string sentence, char separator = ' ')
    {
        // Empty entries are dropped, so repeated separators collapse: "a  b" becomes "A B".
        return sentence.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(substring => StringToTitleCase(substring)).ToList()
            .JoinAsString<string>(Convert.ToString(separator), false);
    }
    #endregion

    public static string[] ConvertToStringArray<T>(this IEnumerable<T> enumerable)
    {
        return enumerable.Select(x => x.ToString()).ToArray();
    }

    public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter = ",", bool smartSpacing = true)
    {
        // A null delimiter joins with nothing; with smartSpacing, a non-empty delimiter gains a
        // trailing space, so "," becomes ", ".
        if (delimiter == null)
            delimiter = "";
        else if (delimiter.Length > 0)
            delimiter = smartSpacing ? delimiter + " " : delimiter;

        return String.Join(delimiter, enumerable.ConvertToStringArray());
    }

    /// <summary>
    /// Returns a string joining a group of delimited values using a separator at the very end
    /// </summary>
    public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter, string conjunction,
        bool oxfordComma = true, bool smartSpacing = true)
    {
        // For ["a","b","c"], ",", "and", the first two items join as "a, b", the delimiter becomes
        // ", " and the conjunction "and ", and the Oxford comma gives "a, b, and c". Zero items
        // return null.
        var count = enumerable.Count();
        if (count == 0)
            return null;
        else if (count == 1)
            return enumerable.First().ToString();
        else if (count == 2)
        {
            // Two items use the conjunction as the delimiter; " and" gains its trailing space in
            // the call below, giving "a and b".
            if (smartSpacing)
                conjunction = " " + conjunction;

            return enumerable.JoinAsString(conjunction, smartSpacing);
        }

        string toReturn = enumerable.Take(count - 1).JoinAsString(delimiter, smartSpacing);

        if (smartSpacing)
        {
            if (delimiter.Length > 0)
                delimiter += " ";

            if (conjunction.Length > 0)
                conjunction += " ";
        }

        if (oxfordComma)
            conjunction = delimiter + conjunction;

        return toReturn + conjunction + enumerable.Last().ToString();
    }

    public static Reporter SideBySide(this Reporter reporter, params Reporter[] otherReporters)
    {
        var reporters = (new List<Reporter>() { reporter }).Concat(otherReporters);

        // The rows include each reporter's header row, since SetHeaderRow stores it in rows, so
        // header first cells become keys too.
        var uniqueKeys = reporters.SelectMany(rep => rep.rows, (rep, r) => r[0]);

        var rows = reporters.Select(rep => rep.rows).ToList();

        OrderedDictionary combinedRows = new OrderedDictionary();

        // build dict mapping keys to row value arrays (with empty cell placeholders)
        foreach (var key in uniqueKeys)
        {
            // The OrderedDictionary keeps keys in first-seen order, and each key gets one cell per
            // reporter, prefilled with the first reporter's empty-cell text.
            if (!combinedRows.Contains(key))
            {
                string[] placeholders = new string[reporters.Count()];
                Array.Fill(placeholders, reporter.emptyCellContent);
                combinedRows.Add(key, placeholders);
            }
        }

        // fill dict values with corresponding string value

        for (int i = 0; i < reporters.Count(); i++)
        {
            // each row in the reporter (minus its key) is joined as a semicolon-separated string
            foreach (var row in rows[i])
                ((string[])combinedRows[row[0]])[i] = row.Skip(1).JoinAsString("; ", false);
        }

        // The merged title joins the source titles with "/", for example "A/B".
        var rep = new Reporter(reporters.Select(r => r.title).JoinAsString("/", false), false, 20);



        rep.SetHeaderRow(new List<string>() { "Keys" }.Concat(reporters.Select(r => r.title)).ToList());

        foreach (var keyframe in combinedRows.Keys)
        {
            List<string> row = new List<string>();

            // Keys are cast to string, so every first cell must be a string.
            row.Add((string)keyframe);

            foreach (var value in (string[])combinedRows[keyframe])
                row.Add(value);

            rep.AddRow(row.ToList());
        }

        return rep;
    }

    /// <summary>
    /// Rows are lists of cells; the header is inserted at rows[0], and maxRowLength tracks the
    /// widest row so that GetOutput can pad shorter rows.
    /// </summary>
    public class Reporter
    {
        public string title { get; set; }
        private int defaultColWidth;
        private string colSeparator;
        private List<string> headerRow { get; set; }
        public List<List<string>> rows { get; set; }
        private bool useMonospaceFlags { get; set; }
        public string emptyCellContent { get; set; }

        private Dictionary<int, int> colWidths = new Dictionary<int, int>();
        private int maxRowLength = 1;

        public Reporter(string title = "Reporter Output", bool useMonospaceFlags = false, int defaultColWidth = 20, string colSeparator = " | ", string emptyCellContent = "-")
        {
            this.title = title;
            this.defaultColWidth = defaultColWidth;
            this.colSeparator = colSeparator;
            this.emptyCellContent = emptyCellContent;

            headerRow = new List<string>();
            rows = new List<List<string>>();
            this.useMonospaceFlags = useMonospaceFlags;
        }

        public void SetHeaderRow(List<string> row)
        {
            headerRow = row;
            maxRowLength = Math.Max(headerRow.Count, maxRowLength);
            rows.Insert(0, row);
        }

        public void SetHeaderRow(params string[] row)
        {
            SetHeaderRow(row.ToList());
        }

        public void SetColWidth(int col, int width)
        {
            colWidths[col] = width;
        }

        public void AddRow(params string[] row)
        {
            AddRow(row.ToList());
        }

        public void AddRow(List<string> row)
        {
            rows.Add(row);
            maxRowLength = Math.Max(row.Count, maxRowLength);
        }

        public string GetOutput()
        {
            StringBuilder builder = new StringBuilder();

            if (useMonospaceFlags)
                builder.AppendLine("<monospace>");

            builder.AppendLine(title);

            foreach (var _row in rows)
            {
                string[] row = new string[maxRowLength];
                Array.Fill(row, emptyCellContent);

                for (int i = 0, l = _row.Count; i < l; ++i)
                    row[i] = _row[i];

                // e.g: "{0,-20}".format(xyz) => "xyz" turned into a 20 character string with a right-hand padding
                for (int i = 0; i < maxRowLength; ++i)
                {
                    int colWidth = 0;
                    // A missing entry, or a width set to 0, falls back to defaultColWidth.
                    colWidths.TryGetValue(i, out colWidth);
                    if (colWidth == 0)
                        colWidth = defaultColWidth;

                    var old = row[i];

                    // Cells longer than the column width are cut to it before padding, so every
                    // cell is exactly colWidth characters wide.
                    row[i] = String.Format(String.Format("{{0,{0}}}", -colWidth), old.Substring(0, Math.Min(old.Length, colWidth)));
                }

                // The line is framed by separators on both ends, then Trim drops the outer spaces:
                // " | a | b | " becomes "| a | b |".
                builder.AppendLine((colSeparator + row.JoinAsString(colSeparator, false) + colSeparator).Trim());
            }

            if (useMonospaceFlags)
                builder.AppendLine("</monospace>");

            return builder.ToString();
        }
    }

    public static string DigitToWord(this int digit, bool approximate = false)
    {
        if (approximate)
        {
            // The range keys are int arrays, which compare by reference, so ranges are matched by
            // scanning rather than by lookup.
            foreach (var range in _approximateRanges)
            {
                var key = range.Key;

                if (digit >= key[0] && digit <= key[1])
                    return range.Value;
            }

            // Values outside 0 to 1000, including negatives, fall through to "countless".
            return "countless";
        }

        if (digit < 20)
            return _smallDigits[digit];

        foreach (var range in _tens)
        {
            var key = range.Key;

            if (digit >= key[0] && digit <= key[1])
            {
                // remainders replaced by small digit words:
                // 23 => "twenty-three"
                int remainder = digit % 10;

                if (remainder > 0)
                    return range.Value + "-" + _smallDigits[remainder];
                else
                    return range.Value;
            }
        }

        // Values of 100 and above match no range and return null.
        return null;
    }

    private static Dictionary<int, string> _smallDigits = new Dictionary<int, string>()
    {
        { 0, "zero" }, { 1, "one" }, { 2, "two" }, { 3, "three" }, { 4, "four" }, { 5, "five" },
        { 6, "six" }, { 7, "seven" }, { 8, "eight" }, { 9, "nine" }, { 10, "ten" },
        { 11, "eleven" }, { 12, "twelve" }, { 13, "thirteen" }, { 14, "fourteen" }, { 15, "fifteen" },
        { 16, "sixteen" }, { 17, "seventeen" }, { 18, "eighteen" }, { 19, "nineteen" }
    };

    private static Dictionary<int[], string> _tens = new Dictionary<int[], string>()
    {
        { new int[] { 20, 29 }, "twenty" },
        { new int[] { 30, 39 }, "thirty" },
        { new int[] { 40, 49 }, "forty" },
        { new int[] { 50, 59 }, "fifty" },
        { new int[] { 60, 69 }, "sixty" },
        { new int[] { 70, 79 }, "seventy" },
        { new int[] { 80, 89 }, "eighty" },
        { new int[] { 90, 99 }, "ninety" }
    };

    private static Dictionary<int[], string> _approximateRanges = new Dictionary<int[], string>()
    {
        { new int[] { 0, 0 }, "zero" },
        { new int[] { 1, 1 }, "one" },
        { new int[] { 2, 2 }, "a couple" },
        { new int[] { 3, 4}, "a few" },
        { new int[] { 5, 7 }, "half a dozen" },
        { new int[] { 8, 12 }, "a dozen" },
        { new int[] { 13, 1000 }, "many" }
    };

    #region Easter Egg
    internal static string Encode(string text)
    {
        // Each UTF-8 byte is XORed with the same fixed value; applying XOR twice restores the
        // byte, so Decode(Encode(s)) equals s.
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        for (var i = 0; i < bytes.Length; ++i)
            bytes[i] = (byte)(bytes[i] ^ 72);
        return Convert.ToBase64String(bytes);
    }

    internal static string Decode(string text)
    {
        // Input that is not valid Base64 makes FromBase64String throw.
        byte[] bytes = Convert.FromBase64String(text);
        for (var i = 0; i < bytes.Length; ++i)
            bytes[i] = (byte)(bytes[i] ^ 72);
        return Encoding.UTF8.GetString(bytes);
    }
    #endregion
}
