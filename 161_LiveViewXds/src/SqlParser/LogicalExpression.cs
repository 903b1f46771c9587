/*
 * Parses a run of SQL tokens into flat conditions, each shaped as optional opening brackets, a
 * field, an optional negation, an operator, a value, optional closing brackets and an optional
 * AND/OR joining it to the next one. The static Parse walks the range and hands each condition to
 * ParseNext, which moves through it using NextToken, ParseValue and ParseOperator. Every bad or
 * missing token ends parsing with an ArgumentException. The properties carry the result and set
 * how it serializes to JSON.
 */
namespace LiveView.Xds.SqlParser;

using System.Text;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using JsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;

internal class LogicalExpression {
    /// <summary>
    /// Lazy: each condition is parsed only when the caller enumerates it, so parse errors also
    /// surface during enumeration. The loop ends once ParseNext's returned index reaches end.
    /// </summary>
    public static IEnumerable<LogicalExpression> Parse(SqlParsingConfiguration config, IReadOnlyList<SqlToken> tokens, int start, int end) {
        ArgumentNullException.ThrowIfNull(config, nameof(config));
        ArgumentNullException.ThrowIfNull(tokens, nameof(tokens));

        var index = start;
        while (index < end) {
            var expression = new LogicalExpression();
            index = expression.ParseNext(config, tokens, index, end);
            yield return expression;
        }
    }

    /// <summary>
    /// Returns the index just past this condition's AND/OR, or end when the condition is the last
    /// one.
    /// </summary>
    private int ParseNext(SqlParsingConfiguration config, IReadOnlyList<SqlToken> tokens, int start, int end) {
        SqlToken token;
        int index = start;
        // Counts leading '(' characters; NextToken throws if only whitespace remains, so a range
        // ending in brackets fails here.
        while (true) {
            index = NextToken(tokens, index, end);
            token = tokens[index];
            if (token.IsToken || token.Character != '(') break;
            if (config.NoBrackets) Error(token);
            OpenBrackets++;
            index++;
        }

        string text = ParseValue(tokens, index, end, out index);
        string? field = null;
        // Maps the parsed name through FieldNames; unknown names keep their raw text unless
        // WhiteList is set, which rejects them.
        if (!(config.FieldNames?.TryGetValue(text, out field) ?? false)) {
            if (config.WhiteList) Error(token);
            field = text;
        }
        Field = field;
        // ParseValue leaves index on the last token it consumed, hence the pre-increment before
        // looking further.
        index = NextToken(tokens, ++index, end);
        token = tokens[index];
        // Each '!' or NOT flips Not, so two of them cancel; for example, '!' followed by '='
        // leaves Method "=" with Not set, and Operator reports "!=".
        while ((token.IsCharacter && token.Character == '!') || (token.IsToken && token.Token == Parser.Tokens.Not)) {
            Not = !Not;
            index = NextToken(tokens, ++index, end);
            token = tokens[index];
        }

        text = ParseOperator(tokens, index, end, out index);
        if (config.WhiteList) {
            if (!(config.Operators?.Contains(text) ?? false)) Error(token);
        }
        Method = text;
        index = NextToken(tokens, ++index, end);
        Value = ParseValue(tokens, index, end, out index);

        // Trailing ')' characters are counted; endAllowed lets the range end here without an
        // error.
        while (++index < end) {
            index = NextToken(tokens, index, end, true);
            if (index >= end) break;
            token = tokens[index];
            if (token.IsToken || token.Character != ')') break;
            CloseBrackets++;
        }

        if (index < end) {
            token = tokens[index];
            // Anything after the value and closing brackets must be AND or OR (only AND under
            // AndOnly); that token is stored and skipped.
            if (!token.IsToken || (token.Token != Parser.Tokens.And && token.Token != Parser.Tokens.Or))
                Error(token);

            if (config.AndOnly && token.Token != Parser.Tokens.And)
                Error(token);

            LogicalOperator = token.Token;
            index++;
        }

        return index;
    }

    /// <summary>
    /// Skips whitespace and line ends and returns the first character token or allowed keyword
    /// token. A disallowed token type raises an error. Running out of tokens returns end only when
    /// endAllowed is true and otherwise throws.
    /// </summary>
    private static int NextToken(IReadOnlyList<SqlToken> tokens, int start, int end, bool endAllowed = false) {
        for (var index = start; index < end; index++) {
            var token = tokens[index];
            if (!token.IsToken) return index;
            var tokenType = token.Token;
            if (tokenType == Parser.Tokens.White_Space || tokenType == Parser.Tokens.EndOfLine) continue;
            if (!SqlExpressionScanner.IsValidExpressionTokenType(tokenType)) Error(token);
            return index;
        }
        return endAllowed ? end : throw new ArgumentException("Unexpected end of input");
    }

    /// <summary>
    /// Reads one value and leaves index on its last token: a plain token, "a.b" for
    /// identifier-dot-identifier, or a bracketed run such as "f(x)" or "(1,2)". Inside brackets,
    /// text is copied without added spacing, nested brackets are tracked by depth, and an unclosed
    /// bracket throws.
    /// </summary>
    private static string ParseValue(IReadOnlyList<SqlToken> tokens, int start, int end, out int index) {
        index = NextToken(tokens, start, end);
        var token = tokens[index];
        var builder = new StringBuilder();
        builder.Append(token.Value);

        if (token.IsToken && token.Token == Parser.Tokens.Identifier) {
            if (index + 2 < end && tokens[index + 1].IsCharacter && tokens[index + 1].Character == '.'
                && tokens[index + 2].IsToken && tokens[index + 2].Token == Parser.Tokens.Identifier) {
                builder.Append('.');
                builder.Append(tokens[index + 2].Value);
                index += 2;
                return builder.ToString();
            }
            if (index + 1 >= end || !tokens[index + 1].IsCharacter || tokens[index + 1].Character != '(')
                return builder.ToString();

            token = tokens[++index];
            builder.Append(token.Value);
        }

        if (token.IsCharacter) {
            // A character value is allowed only when it opens a bracket.
            if (token.Character != '(') Error(token);
            int depth = 1;
            while (++index < end) {
                var current = tokens[index];
                if (!current.IsCharacter) {
                    builder.Append(current.Text);
                    continue;
                }
                builder.Append(current.Character);
                if (current.Character == '(') {
                    depth++;
                } else if (current.Character == ')' && --depth == 0) {
                    break;
                }
            }
            if (depth > 0) throw new ArgumentException("Unexpected end of input");
        }

        return builder.ToString();
    }

    /// <summary>
    /// A non-character token such as a keyword is the whole operator. Otherwise all directly
    /// adjacent character tokens are joined, so '&lt;' followed by '=' gives "&lt;=".
    /// </summary>
    private static string ParseOperator(IReadOnlyList<SqlToken> tokens, int start, int end, out int index) {
        index = NextToken(tokens, start, end);
        var token = tokens[index];
        if (!token.IsCharacter) return token.Value;

        var builder = new StringBuilder();
        builder.Append(token.Character);
        while (index + 1 < end && tokens[index + 1].IsCharacter) {
            token = tokens[++index];
            builder.Append(token.Character);
        }
        return builder.ToString();
    }

    private static void Error(SqlToken token) {
        throw new ArgumentException($"Unrecognized token '{token}' at {token.Start}");
    }

    /// <summary>
    /// Serialized as "op", with the negation folded in as a leading '!'.
    /// </summary>
    [JsonPropertyName("op")]
    public string Operator => Not ? ("!" + Method) : Method;

    [JsonPropertyName("field")]
    public string Field { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonIgnore]
    public bool Not { get; set; }

    [JsonIgnore]
    public string Method { get; set; }

    /// <summary>
    /// Serialized as "operator" by enum name, and left out when it still holds its default, as on a
    /// condition with no AND/OR after it.
    /// </summary>
    [JsonPropertyName("operator"), JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault), System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public Parser.Tokens LogicalOperator { get; set; }

    [JsonIgnore]
    public int OpenBrackets { get; set; }

    [JsonIgnore]
    public int CloseBrackets { get; set; }
}
