using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Helpers for JSON that a database query returns as one value.
    /// </summary>
    public static class JsonResultExtensions
    {
        /// <summary>
        /// The value as a JSON array text: an object is wrapped in brackets. A missing value (null or DBNull) gives "[]" when
        /// emptyWhenMissing is set and otherwise throws KeyNotFoundException.
        /// </summary>
        public static string AsJsonArray(this object value, bool emptyWhenMissing)
        {
            var text = value is null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return emptyWhenMissing ? "[]" : throw new KeyNotFoundException();
            }

            return text.StartsWith('[') ? text : "[" + text + "]";
        }

        /// <summary>
        /// Passes the value to a function, so a call can be chained.
        /// </summary>
        public static TResult Apply<T, TResult>(this T value, Func<T, TResult> function)
        {
            ArgumentNullException.ThrowIfNull(function);
            return function(value);
        }
    }
}
