/*
 * Tokenizes a SQL string with the SQL Server parser's Scanner. Each token it returns is wrapped,
 * in source order, as a SqlToken with its start and end positions, until GetNext returns 128.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    internal static class SqlParser
    {
        public static IReadOnlyList<SqlToken> Parse(string sql)
        {
            List<SqlToken> result = new List<SqlToken>();
            Scanner scanner = new Scanner(new ParseOptions());
            int startPositionCurrentLine = 0;
            scanner.SetSource(sql, 0);
            int token;
            while ((token = scanner.GetNext(ref startPositionCurrentLine, out var start, out var end, out var _, out var _)) != 128)
            {
                SqlToken item = new SqlToken(sql, token, start, end);
                result.Add(item);
            }
            return result;
        }
    }
}
