/*
 * Splits a token list into clauses, each headed by a keyword token. Every clause start must be a
 * keyword; an SqlExpressionScanner reads its expressions and reports where the next clause begins.
 * Each Scan call clears and refills the shared builder, so Clauses reflects only the latest scan.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    internal class SqlStatementScanner: ISqlScanner
    {
        public IReadOnlyList<(Tokens Statement, IReadOnlyList<string> Expression, int Start, int End)> Clauses => builder;
        public Func<string, string> NameConverter { get; set; }

        List<(Tokens Statement, IReadOnlyList<string> Expression, int Start, int End)> builder = new();

        public virtual void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end)
        {
            ArgumentNullException.ThrowIfNull(tokens);
            builder.Clear();
            var scanner = new SqlExpressionScanner() { NameConverter = NameConverter };
            int x;
            for (x = start; x < tokens!.Count; x = end)
            {
                var token = tokens[x];
                if (!token.IsToken)
                {
                    throw new ArgumentException($"Invalid syntax '{token.Text}' at {token.Start}");
                }
                scanner.Scan(tokens, x + 1, out end);
                // ToList snapshots the expressions, because the same scanner is reused for every
                // clause. Start and End bound the expression tokens and exclude the keyword.
                builder.Add((token.Token, scanner.Expressions.ToList(), x + 1, end));
            }
            end = x;
        }
    }
}
