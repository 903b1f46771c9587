/*
 * Splits a run of tokens into top-level, comma-separated expression strings. Scan walks from start
 * until it meets a token type outside the allowed set, renames identifiers on the way, and
 * collects each expression through Append. LogicalExpression also consults the static allowed set
 * when it skips tokens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    internal class SqlExpressionScanner : ISqlScanner
    {

        /// <summary>
        /// Nesting depth starts at zero on each Scan call; only commas at depth zero split expressions.
        /// </summary>
        private int _nested;
        private readonly List<string> _expressions = new List<string>();

        /// <summary>
        /// Lists the allowed token types; Scan stops at the first token whose type is missing here,
        /// such as the FROM keyword.
        /// </summary>
        private static readonly HashSet<Tokens> _validTokens = new HashSet<Tokens>
        {
            Tokens.TOKEN_ID,
            Tokens.TOKEN_LIKE,
            Tokens.TOKEN_NUMERIC,
            Tokens.TOKEN_IS,
            Tokens.TOKEN_IN,
            Tokens.TOKEN_NULL,
            Tokens.TOKEN_AND,
            Tokens.TOKEN_OR,
            Tokens.TOKEN_NOT,
            Tokens.TOKEN_VARIABLE,
            Tokens.LEX_END_OF_LINE_COMMENT,
            Tokens.TOKEN_STRING,
            Tokens.TOKEN_INTEGER,
            Tokens.TOKEN_OPERATOR,
            Tokens.TOKEN_BETWEEN,
            Tokens.LEX_WHITE,
            Tokens.TOKEN_FALSE,
            Tokens.TOKEN_TRUE
        };

        public IReadOnlyList<string> Expressions => _expressions;

        /// <summary>
        /// A fallback rename table, used only when NameConverter is null or returns null.
        /// </summary>
        public IReadOnlyDictionary<string, string> Names { get; set; }

        public Func<string, string> NameConverter { get; set; }

        public static bool IsValidExpressionTokenType(Tokens tokenType)
        {
            return _validTokens.Contains(tokenType);
        }

        /// <summary>
        /// The out parameter end receives the index of the token that stopped the scan, or
        /// tokens.Count when every token was consumed. An empty list always throws, because start
        /// cannot be in range.
        /// </summary>
        public void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end)
        {
            if (tokens == null)
            {
                throw new ArgumentNullException("tokens");
            }
            if (start < 0 || start >= tokens.Count)
            {
                throw new IndexOutOfRangeException("start");
            }
            _expressions.Clear();
            _nested = 0;
            StringBuilder stringBuilder = new StringBuilder();
            int i;
            for (i = start; i < tokens.Count; i++)
            {
                SqlToken sqlToken = tokens[i];
                string text = sqlToken.Text;
                if (sqlToken.IsToken)
                {
                    Tokens token = sqlToken.Token;
                    if (!_validTokens.Contains(token))
                    {
                        break;
                    }
                    if (token == Tokens.TOKEN_ID)
                    {
                        // NameConverter wins when it returns non-null; otherwise Names is tried,
                        // and an identifier found in neither keeps its own text.
                        string renamed = NameConverter?.Invoke(text);
                        if (renamed != null || (Names?.TryGetValue(text, out renamed)).GetValueOrDefault())
                        {
                            text = renamed;
                        }
                    }
                }
                else
                {
                    switch (sqlToken.Character)
                    {
                        case '(':
                        case '[':
                            _nested++;
                            break;
                        case ')':
                        case ']':
                            _nested--;
                            break;
                        // A top-level comma closes the current expression and is not itself
                        // copied. Commas inside () or [] stay in the text, so "f(a,b),c" yields
                        // "f(a,b)" and "c".
                        case ',':
                            if (_nested == 0)
                            {
                                Append(stringBuilder);
                                continue;
                            }
                            break;
                    }
                }
                // One space stands in for any gap between the previous token's End and this
                // token's Start, so adjacent tokens are joined without a space.
                if (i > start && tokens[i - 1].End + 1 != tokens[i].Start)
                {
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append(text);
            }
            end = i;
            // Flushes the final expression. A trailing comma, or a scan that stops on its first
            // token, leaves it empty, and that throws.
            Append(stringBuilder);
        }

        /// <summary>
        /// Rejects empty expressions, so ",a" or "a,,b" throws ArgumentException; otherwise stores
        /// the text and clears the builder for reuse.
        /// </summary>
        private void Append(StringBuilder expression)
        {
            if (expression.Length == 0)
            {
                throw new ArgumentException("Empty expression");
            }
            _expressions.Add(expression.ToString());
            expression.Clear();
        }
    }
}
