using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    /// <summary>
    /// Scanners only read tokens, since the list is read-only.
    /// </summary>
    interface ISqlScanner
    {
        /// <summary>
        /// Tries to scan the token sequence starting at index <paramref name="start"/>.
        /// The scanner has to call .ScanComplete on the next position before returning,
        /// if the scan was successfull. Otherwise it must not call .ScanComplete.
        /// </summary>
        /// <param name="start">Position from where scanning sholud start</param>
        /// <param name="end">Position where scanning ended when succesfull, otherwise 0.</param>
        void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end);
    }
}
