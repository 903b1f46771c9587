namespace Dratavo.DorriRo.Framework.Core.Extensions
{
    using System;

    public static class StringExtensions
    {
        /// <summary>
        /// Compares ordinally without regard to case; two nulls are equal.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
