/*
 * Splits a token run into top-level comma-separated expressions, stopping at the first keyword
 * token outside the allowed set. Identifiers are renamed first through NameConverter, then through
 * Names. Bracket depth stops commas inside "(...)" or "[...]" from splitting. The static set also
 * decides which token types LogicalExpression accepts.
 */
namespace LiveView.Xds.SqlParser;

using System.Text;

internal class SqlExpressionScanner : ISqlScanner {
    private static readonly HashSet<Parser.Tokens> validTokenTypes = new HashSet<Parser.Tokens> {
            Parser.Tokens.Identifier, Parser.Tokens.IntegerValue, Parser.Tokens.StringValue, Parser.Tokens.HexValue,
            Parser.Tokens.MoneyValue, Parser.Tokens.Star, Parser.Tokens.And, Parser.Tokens.Or,
            Parser.Tokens.Not, Parser.Tokens.BetweenAnd, Parser.Tokens.GT,
            Parser.Tokens.LT, Parser.Tokens.NE, Parser.Tokens.NOT_GT, Parser.Tokens.NOT_LT,
            Parser.Tokens.White_Space, Parser.Tokens.Like, Parser.Tokens.EndOfLine
        };

    /// <summary>
    /// Bracket nesting at the current token; a comma splits only while it is exactly zero.
    /// </summary>
    private int depth;
    private readonly List<string> expressions = [];

    public IReadOnlyList<string> Expressions => expressions;
    public IReadOnlyDictionary<string, string>? Names { get; set; }
    public Func<string, string>? NameConverter { get; set; }

    public static bool IsValidExpressionTokenType(Parser.Tokens tokenType) {
        return SqlExpressionScanner.validTokenTypes.Contains(tokenType);
    }

    public void Scan(IReadOnlyList<SqlToken> tokens, int start, out int end) {
        ArgumentNullException.ThrowIfNull(tokens, nameof(tokens));
        // Rejects an empty token list too, because any start fails the check.
        if (start < 0 || start >= tokens.Count) {
            throw new IndexOutOfRangeException(nameof(start));
        }
        expressions.Clear();
        depth = 0;
        var sb = new StringBuilder();
        int i = start;

        for (; i < tokens.Count; i++) {
            var t = tokens[i];
            var text = t.Text;
            if (t.IsToken) {
                var tk = t.Token;
                if (!SqlExpressionScanner.validTokenTypes.Contains(tk)) {
                    break;
                }
                if (tk == Parser.Tokens.Identifier) {
                    var name = NameConverter?.Invoke(text);
                    // A null from NameConverter falls back to Names; if neither maps the name, the
                    // original text is kept.
                    if (name != null || Names != null && Names.TryGetValue(text, out name)) {
                        text = name;
                    }
                }
            } else {
                switch (t.Character) {
                    case '(':
                    case '[':
                        depth++;
                        break;
                    case ')':
                    case ']':
                        depth--;
                        break;
                    case ',':
                        if (depth == 0) {
                            AddExpression(sb);
                            // The comma itself is not copied into either expression.
                            continue;
                        }
                        break;
                }
            }

            // Inserts one space where the previous token's inclusive End is not directly before
            // this token's Start.
            if (i > start && tokens[i - 1].End + 1 != tokens[i].Start) {
                sb.Append(' ');
            }
            sb.Append(text);
        }

        // Reports where scanning stopped: the rejected token's index, or tokens.Count.
        end = i;
        AddExpression(sb);
    }

    private void AddExpression(StringBuilder stringBuilder) {
        // Throws for an empty segment, as with "a,,b", a leading or trailing comma, or a run whose
        // first token is rejected.
        if (stringBuilder.Length == 0) {
            throw new ArgumentException("Empty expression");
        }
        expressions.Add(stringBuilder.ToString());
        stringBuilder.Clear();
    }
}
