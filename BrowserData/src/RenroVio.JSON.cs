/*
 * Parses JSON text into nested Dictionary<string, object>, List<object>, string, bool, int, long,
 * double and null values, and prints such a tree back with tab indentation. Parsing is recursive
 * descent over TextParser's shared Position, Line and Column. ParseValue skips separators and
 * dispatches on the next character to String, List, Dictionary or Keyword, each of which moves
 * Position past what it consumes. TextParser's constructor runs ParseValue at once and stores the
 * tree in Result, which ToString formats through ObjectToString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;

namespace BrowserData
{
    class JsonDocument : TextParser
    {
        private const char LeftBrace = '{';
        private const char RightBrace = '}';

        private const char LeftBracket = '[';
        private const char RightBracket = ']';

        private const char Quot = '\"';
        private const char Separator = ',';
        private const char Colon = ':';

        private const char Lf = '\n';
        private const char Cr = '\r';
        private const char Space = ' ';
        private const char Escape = '\\';

        private const string True = "true";
        private const string False = "false";
        private const string Null = "null";

        private readonly static Regex IsNumeric = new Regex(@"^-?\d+(\.\d+)?([eE]([+\-])?\d+)?$");

        /// <summary>
        /// Parsing happens inside the base constructor, so an instance exists only for text whose
        /// top value parses to something other than null. Empty text, or a bare null, throws
        /// IOException.
        /// </summary>
        public JsonDocument(string source)
            : base(source)
        { }

        /// <summary>
        /// Commas and colons are skipped like whitespace, so their placement is not checked; a key
        /// and its value in an object are simply the next two values read. A closing bracket or
        /// brace is consumed and returns null, which is how List and Dictionary find their end.
        /// </summary>
        protected override object ParseValue()
        {
            while (Position < Length)
            {
                var c = Source[Position];
                Position++;
                Column++;
                switch (c)
                {
                    case Quot:
                        return String();
                    case Space:
                    case Tab:
                    case Cr:
                    case Separator:
                    case Colon:
                        break;
                    case Lf:
                        Line++;
                        Column = 1;
                        break;
                    case LeftBracket:
                        return List();
                    case LeftBrace:
                        return Dictionary();
                    case RightBrace:
                    case RightBracket:
                        return null;
                    case Escape:
                    default:
                        // The character is put back so that Keyword sees the whole word from its
                        // first character.
                        Position--;
                        return Keyword();
                }
            }

            return null;
        }

        private List<object> List()
        {
            var list = new List<object>();
            var o = ParseValue();
            // A null from ParseValue is either a closing mark or a JSON null, told apart by the
            // character just consumed. For [1,null,2], both 1 and null end on a comma, so null is
            // kept as an element. Reading 2 stops before the ], and the next ParseValue consumes
            // the ] and returns null, which ends the list.
            while (o != null || (Position < Length && Source[Position - 1] != RightBracket && Source[Position - 1] != RightBrace))
            {
                list.Add(o);
                o = ParseValue();
            }

            return list;
        }

        /// <summary>
        /// Reads a bare value up to a comma, closing bracket or closing brace. A comma is consumed;
        /// a closing mark is left for the caller. Whitespace inside is dropped and case is ignored, so "TRUE" and "tr ue"
        /// both read as true.
        /// </summary>
        private object Keyword()
        {
            var builder = new StringBuilder();
            var quit = false;
            while (Position < Length && !quit)
            {
                var c = Source[Position];
                Position++;
                switch (c)
                {
                    case Separator:
                        quit = true;
                        break;
                    case RightBracket:
                    case RightBrace:
                        Position--;
                        Column--;
                        quit = true;
                        break;
                    case Space:
                    case Tab:
                    case Lf:
                    case Cr:
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
                Column++;
            }
            // Lowercasing makes true, false, null and exponent letters case-insensitive.
            var s = builder.ToString().ToLower();
            switch (s)
            {
                case True:
                    return true;
                case False:
                    return false;
                case Null:
                    return null;
            }

            var match = IsNumeric.Match(s);

            if (match.Success)
            {
                // Group 1 is the fraction and group 2 the exponent; either one gives a double,
                // otherwise an int. "12" gives 12, "1.5" gives 1.5 and "1e3" gives 1000.0. An
                // integer outside Int32 range gives a long, or a double beyond Int64 range.
                if (match.Groups[1].Success || match.Groups[2].Success)
                {
                    return Double.Parse(s, CultureInfo.InvariantCulture);
                }
                int n;
                if (Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                {
                    return n;
                }
                long l;
                if (Int64.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                return Double.Parse(s, CultureInfo.InvariantCulture);
            }

            // Any other word, such as an unquoted name, throws IOException with the current line
            // and column.
            throw new IOException(FormatError("JSON_Value_Invalid", s));
        }

        /// <summary>
        /// Reads up to the closing quote; the opening quote has already been consumed. Escape
        /// sequences are kept as written, backslash included, and are not converted. isEscape only
        /// stops an escaped quote from ending the string, so the text "a\"b" gives a\"b, and "a\\"
        /// ends after the second backslash.
        /// </summary>
        private string String()
        {
            var builder = new StringBuilder();
            var isEscape = false;

            while (Position < Length)
            {
                var c = Source[Position];
                Position++;
                switch (c)
                {
                    case Quot:
                        if (!isEscape)
                        {
                            return builder.ToString();
                        }
                        builder.Append(c);
                        isEscape = false;
                        break;

                    case Escape:
                        builder.Append(c);
                        isEscape = !isEscape;
                        break;

                    default:
                        if (isEscape)
                        {
                            isEscape = false;
                        }
                        builder.Append(c);
                        break;
                }
                Column++;
            }

            throw new IOException(FormatError("JSON_Character_Required_Error", Quot));

        }

        /// <summary>
        /// Reads key and value pairs until the next value is not a string. The closing brace
        /// returns null and ends the loop, and so does a key that is not a quoted string. A
        /// repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, object> Dictionary()
        {
            var dict = new Dictionary<string, object>();
            var s = ParseValue() as string;
            while (s != null)
            {
                var o1 = ParseValue();
                dict.Add(s, o1);
                s = ParseValue() as string;
            }
            return dict;
        }

        /// <summary>
        /// tabCount is the indent of the members, and the closing mark gets one tab less. For
        /// example, ToString passes 1, so {"a":[1]} prints the key line with one tab, the list item
        /// with two, the inner ] with one and the final } with none.
        /// </summary>
        private string ObjectToString(object obj, int tabCount)
        {
            var builder = new StringBuilder();
            if (obj is Boolean)
            {
                builder.Append(((bool)obj) ? True : False);
            }
            else if (obj == null)
            {
                builder.Append(Null);
            }
            else if (obj is Dictionary<string, object>)
            {
                builder.Append(LeftBrace);
                var d = (Dictionary<string, object>)obj;
                var i = d.Count;
                var counter = 0;
                foreach (var pair in d)
                {
                    builder.Append(Lf);
                    AppendIndented(builder, string.Format("\"{0}\": {1}", pair.Key, ObjectToString(pair.Value, tabCount + 1)), tabCount);
                    counter++;
                    if (counter < i)
                    {
                        builder.Append(Separator);
                    }
                }
                builder.Append(Lf);
                AppendIndented(builder, RightBrace, tabCount - 1);
            }
            else if (obj is List<object>)
            {
                builder.Append(LeftBracket);
                var l = (List<object>)obj;
                var i = l.Count;
                var counter = 0;
                foreach (var o in l)
                {
                    builder.Append(Lf);
                    AppendIndented(builder, ObjectToString(o, tabCount + 1), tabCount);
                    counter++;
                    if (counter < i)
                    {
                        builder.Append(Separator);
                    }
                }
                builder.Append(Lf);
                AppendIndented(builder, RightBracket, tabCount - 1);
            }
            else if (obj is string)
            {
                // Strings are written between quotes exactly as stored; because String keeps
                // escape sequences as read, a parsed string prints back unchanged.
                builder.Append(Quot);
                builder.Append(obj);
                builder.Append(Quot);
            }
            else
            {
                // Numbers are formatted with the invariant culture, so 1.5 prints with a point
                // whatever the current culture is.
                builder.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        public override string ToString()
        {
            return ObjectToString(Result, 1);
        }
    }
}
