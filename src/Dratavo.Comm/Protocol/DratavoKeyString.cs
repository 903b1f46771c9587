using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// A set of typed key/value pairs carried as one string: <c>key=value;key=value;</c>.
    /// Strings are written in double quotes (<c>\"</c> and <c>\\</c> escaped), numbers bare; a bare value
    /// reads back as Int32 or Int64 when it is an integer and as a string otherwise. Null values are not written.
    /// </summary>
    public class DratavoKeyString
    {
        private const char Separator = ';';
        private const char Assign = '=';
        private const char Quote = '"';
        private const char Escape = '\\';

        private readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);

        public DratavoKeyString(IDictionary<string, object> values)
        {
            foreach (var pair in values)
                _values[pair.Key] = pair.Value;
        }

        public DratavoKeyString(string keyString)
        {
            var i = 0;
            while (i < keyString.Length)
            {
                var assign = keyString.IndexOf(Assign, i);
                if (assign < 0)
                    throw new FormatException($"Missing '{Assign}' after position {i}");

                var key = keyString.Substring(i, assign - i);
                i = assign + 1;
                _values[key] = i < keyString.Length && keyString[i] == Quote
                    ? ReadQuoted(keyString, ref i)
                    : ReadBare(keyString, ref i);

                if (i < keyString.Length && keyString[i] != Separator)
                    throw new FormatException($"Expected '{Separator}' at position {i}");
                i++;
            }
        }

        /// <summary>
        /// Gets the value of a key, or null when the key is not present.
        /// </summary>
        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public uint GetUInt32(string key) => Convert.ToUInt32(this[key], CultureInfo.InvariantCulture);

        /// <summary>
        /// Writes every pair, each one closed by a separator.
        /// </summary>
        public string Serialize()
        {
            var builder = new StringBuilder();
            foreach (var (key, value) in _values)
            {
                if (value == null)
                    continue;

                builder.Append(key).Append(Assign);
                if (value is string text)
                    builder.Append(Quote).Append(text.Replace(@"\", @"\\").Replace("\"", "\\\"")).Append(Quote);
                else
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                builder.Append(Separator);
            }

            return builder.ToString();
        }

        private static string ReadQuoted(string keyString, ref int i)
        {
            var builder = new StringBuilder();
            for (i++; i < keyString.Length && keyString[i] != Quote; i++)
            {
                if (keyString[i] == Escape)
                    i++;
                builder.Append(keyString[i]);
            }

            if (i >= keyString.Length)
                throw new FormatException("Unterminated quoted value");
            i++;
            return builder.ToString();
        }

        private static object ReadBare(string keyString, ref int i)
        {
            var end = keyString.IndexOf(Separator, i);
            if (end < 0)
                end = keyString.Length;

            var text = keyString.Substring(i, end - i);
            i = end;

            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue))
                return intValue;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longValue))
                return longValue;
            return text;
        }
    }
}
