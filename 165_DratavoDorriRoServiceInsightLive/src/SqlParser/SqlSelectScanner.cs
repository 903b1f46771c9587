/*
 * Checks that a token list forms a SELECT with an optional FROM and then an optional WHERE, and
 * exposes each clause's expression list. The base scan splits the tokens into keyword clauses
 * first. A cursor seq then walks those clauses: clause 0 must be SELECT, and the private Scan
 * consumes FROM and WHERE only if they come next in that order. Each violation raises
 * ArgumentException.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    internal class SqlSelectScanner : SqlStatementScanner
    {
        public IReadOnlyList<string> Select { get; private set; }
        public IReadOnlyList<string> From { get; private set; }
        public IReadOnlyList<string> Where { get; private set; }

        public override void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end)
        {
            Select = null;
            From = null;
            Where = null;
            base.Scan(tokens, start, out end);

            if (Clauses.Count == 0)
                throw new ArgumentException("Empty statment");

            var (statement, list, _, _) = Clauses[0];
            int seq;
            if (statement != Tokens.TOKEN_SELECT)
            {
                var token = tokens[start];
                throw new ArgumentException($"Not SELECT statment: {token.Text} at {token.Start}");
            }
            Select = list;
            seq = 1;
            From = Scan(Tokens.TOKEN_FROM, ref seq);
            // A null result means the clause is absent, which is allowed. A present clause may
            // hold only one expression.
            if (From?.Count > 1)
                throw new ArgumentException("Invalid FROM clause");
            Where = Scan(Tokens.TOKEN_WHERE, ref seq);
            if (Where?.Count > 1)
                throw new ArgumentException("Invalid WHERE clause");

            // Leftover clauses fail here. Example: in SELECT a WHERE b FROM t, the FROM check sees
            // WHERE and returns null, WHERE moves seq to 2, and FROM is left over.
            if (seq < Clauses.Count)
            {
                throw new ArgumentException($"Invalid SELECT statment: {Clauses[seq].Statement}");
            }

            if (end != tokens.Count)
            {
                var token = tokens[end];
                throw new ArgumentException($"Invalid SELECT statment '{token.Text}' at {token.Start}");
            }            
        }

        /// <summary>
        /// Advances seq only when the clause at seq has the expected keyword, so an absent clause
        /// consumes nothing.
        /// </summary>
        IReadOnlyList<string> Scan(Tokens tk, ref int seq)
        {
            if (seq >= Clauses.Count)
                return null;
            var (t, list, _, _) = Clauses[seq];
            if (t != tk)
                return null;
            seq += 1;
            return list;
        }
    }
}
