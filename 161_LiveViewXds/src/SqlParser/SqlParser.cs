/*
 * Turns SQL text into a list of SqlToken by calling the SQL Server parser's Scanner until GetNext
 * returns 128. The scanner state is passed by reference into each GetNext call, and each token
 * records the source text, its token code and its start and end positions.
 */
using Microsoft.SqlServer.Management.SqlParser.Parser;
using System.Collections.Generic;

namespace LiveView.Xds.SqlParser;

internal static class SqlParser {
    public static IReadOnlyList<SqlToken> Parse(string sql) {
        var tokens = new List<SqlToken>();
        var scanner = new Scanner(new ParseOptions());
        int state = 0;
        scanner.SetSource(sql, 0);
        while (true) {
            int token, tokenStart, tokenEnd;
            bool isMatchedQuotedIdentifiers, isMatchedBrackets;

            token = scanner.GetNext(ref state, out tokenStart, out tokenEnd, out isMatchedQuotedIdentifiers, out isMatchedBrackets);
            if (token == 128) {
                break;
            }
            var t = new SqlToken(sql, token, tokenStart, tokenEnd);
            tokens.Add(t);
        }
        return tokens;
    }
}
