using System.Collections.Generic;

namespace LiveView.Xds.SqlParser;

/// <summary>
/// Scans SQL tokens and extracts topic usage information.
/// </summary>
internal interface ISqlScanner
{
    /// <summary>
    /// Scans a token sequence starting at the given position, detecting topic usage.
    /// </summary>
    /// <param name="tokens">The full token list.</param>
    /// <param name="start">Index to start scanning from.</param>
    /// <param name="end">Outputs the exclusive end index of the scanned segment.</param>
    void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end);
}
