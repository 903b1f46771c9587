using System.Globalization;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    internal static class SqlErrorCodeFormatter
    {
        /// <summary>
        /// Text for a SQL Server error number, for example "SQL Server error 18456".
        /// </summary>
        public static string SqlErrorToString(int errorNumber)
        {
            return string.Format(CultureInfo.InvariantCulture, "SQL Server error {0}", errorNumber);
        }
    }
}
