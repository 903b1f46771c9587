/*
 * Turns a span of scanner tokens into a flat sequence of field, operator and value conditions
 * joined by AND or OR, in the shape serialized to JSON. Parse creates one instance per condition
 * and hands it the running token index. ParseExpression walks that condition from left to right:
 * opening brackets, the field, any NOT or '!' negations, the operator, the value, closing brackets
 * and the trailing connective. It then returns the index where the next condition starts. The
 * static helpers skip whitespace and comments, gather multi-token fields, values and operators,
 * and throw ArgumentException on anything the configuration does not allow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.SqlServer.Management.SqlParser.Parser;
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{

	internal class LogicalExpression
	{
		/// <summary>
		/// The serialized operator is Method with '!' put in front when Not is set, so Method "="
		/// with Not gives "!=" and Method "LIKE" gives "!LIKE".
		/// </summary>
		[JsonPropertyName("op")]
		public string Operator
		{
			get
			{
				if (!Not)
				{
					return Method;
				}
				return "!" + Method;
			}
		}

		[JsonPropertyName("field")]
		public string Field { get; set; }

		[JsonPropertyName("value")]
		public string Value { get; set; }

		[JsonIgnore]
		public bool Not { get; set; }

		[JsonIgnore]
		public string Method { get; set; }

		/// <summary>
		/// The connective that follows this condition; it stays at the enum default for the last
		/// condition in the span, so it is left out of the JSON.
		/// </summary>
		[JsonPropertyName("operator")]
		[JsonConverter(typeof(JsonStringEnumConverter))]
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public Microsoft.SqlServer.Management.SqlParser.Parser.Tokens LogicalOperator { get; set; }

		/// <summary>
		/// Counts the '(' characters before the field and the ')' characters after the value; they
		/// are only recorded, and this class never compares them.
		/// </summary>
		[JsonIgnore]
		public int OpenBrackets { get; set; }

		[JsonIgnore]
		public int CloseBrackets { get; set; }

		/// <summary>
		/// Because this is an iterator, the null checks and all parsing run only when the result is
		/// enumerated, so a bad token throws at that point rather than at the call.
		/// </summary>
		public static IEnumerable<LogicalExpression> Parse(SqlParsingConfiguration config, IReadOnlyList<SqlToken> tokens, int start, int end)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			if (tokens == null)
			{
				throw new ArgumentNullException("tokens");
			}
			int index = start;
			while (index < end)
			{
				LogicalExpression logicalExpression = new LogicalExpression();
				// ParseExpression returns the index just past the condition's AND or OR, or end
				// for the last condition, so each pass of the loop starts at the next condition.
				index = logicalExpression.ParseExpression(config, tokens, index, end);
				yield return logicalExpression;
			}
		}

		private int ParseExpression(SqlParsingConfiguration config, IReadOnlyList<SqlToken> tokens, int start, int end)
		{
			int index = start;
			SqlToken sqlToken;
			// Leading '(' characters are consumed one by one, skipping whitespace between them;
			// under NoBrackets the first one throws.
			while (true)
			{
				index = Parse(tokens, index, end);
				sqlToken = tokens[index];
				if (sqlToken.IsToken || sqlToken.Character != '(')
				{
					break;
				}
				if (config.NoBrackets)
				{
					ThrowUnrecognizedToken(sqlToken);
				}
				OpenBrackets++;
				index++;
			}
			string text = ParseFull(tokens, index, end, out index);
			string value = null;
			// A null FieldNames map counts as no match. Unmapped names pass through unchanged
			// unless WhiteList is on, in which case the error points at the field's first token.
			if (!(config.FieldNames?.TryGetValue(text, out value)).GetValueOrDefault())
			{
				if (config.WhiteList)
				{
					ThrowUnrecognizedToken(sqlToken);
				}
				value = text;
			}

			Field = value;
			// ParseFull leaves index on the field's last token, so index is advanced before
			// looking for the next significant token.
			index = Parse(tokens, ++index, end);
			sqlToken = tokens[index];
			// Each '!' character token or NOT keyword toggles Not, so two negations cancel. For a
			// separate '!' followed by '=', the '!' sets Not and the operator read next is "=".
			while ((sqlToken.IsCharacter && sqlToken.Character == '!') || (sqlToken.IsToken && sqlToken.Token == Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_NOT))
			{
				Not = !Not;
				index = Parse(tokens, ++index, end);
				sqlToken = tokens[index];
			}
			text = ParseOper(tokens, index, end, out index);
			// With WhiteList on, the operator text must be in Operators, and a null set rejects
			// every operator.
			if (config.WhiteList && !(config.Operators?.Contains(text)).GetValueOrDefault())
			{
				ThrowUnrecognizedToken(sqlToken);
			}
			Method = text;
			index = Parse(tokens, ++index, end);
			Value = ParseFull(tokens, index, end, out index);
			// After the value, whitespace is skipped with end allowed, and each ')' raises
			// CloseBrackets; the loop stops at end or at the first other token.
			while (++index < end)
			{
				index = Parse(tokens, index, end, true);
				if (index >= end)
				{
					break;
				}
				sqlToken = tokens[index];
				if (sqlToken.IsToken || sqlToken.Character != ')')
				{
					break;
				}
				CloseBrackets++;
			}
			// Anything left must be AND, or OR when AndOnly is off; it is stored and stepped over
			// so that the next condition begins after it.
			if (index < end)
			{
				sqlToken = tokens[index];
				if (!sqlToken.IsToken || (sqlToken.Token != Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_AND && sqlToken.Token != Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_OR))
				{
					ThrowUnrecognizedToken(sqlToken);
				}
				if (config.AndOnly && sqlToken.Token != Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_AND)
				{
					ThrowUnrecognizedToken(sqlToken);
				}
				LogicalOperator = sqlToken.Token;
				index++;
			}
			return index;
		}

		/// <summary>
		/// Returns the index of the next significant token, skipping the two token kinds in the
		/// condition; a token outside the scanner's valid set throws. Running past end throws,
		/// or returns end when endAllowed is set.
		/// </summary>
		private static int Parse(IReadOnlyList<SqlToken> tokens, int start, int end, bool endAllowed = false)
		{
			for (int i = start; i < end; i++)
			{
				SqlToken sqlToken = tokens[i];
				// Character tokens such as '(' or '=' are returned as they are, without the
				// token-type check.
				if (!sqlToken.IsToken)
				{
					return i;
				}
				Microsoft.SqlServer.Management.SqlParser.Parser.Tokens token = sqlToken.Token;
				if (token != Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.LEX_WHITE && token != Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.LEX_END_OF_LINE_COMMENT)
				{
					if (!SqlExpressionScanner.IsValidExpressionTokenType(token))
					{
						ThrowUnrecognizedToken(sqlToken);
					}
					return i;
				}
			}
			return endAllowed ? end : throw new ArgumentException("Unexpected end of input");
		}

		/// <summary>
		/// Reads one field or value from the next significant token and sets parsedEnd to its last
		/// token. An identifier joined by '.' to an identifier gives "t.col", and only one dot is
		/// joined. An identifier directly followed by '(' takes in the whole bracketed argument
		/// list. A lone '(' reads up to its matching ')', and any other token yields its Value
		/// alone.
		/// </summary>
		private static string ParseFull(IReadOnlyList<SqlToken> tokens, int start, int end, out int parsedEnd)
		{
			parsedEnd = Parse(tokens, start, end);
			SqlToken sqlToken = tokens[parsedEnd];
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(sqlToken.Value);
			if (sqlToken.IsToken && sqlToken.Token == Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_ID)
			{
				if (parsedEnd + 2 < end && tokens[parsedEnd + 1].IsCharacter && tokens[parsedEnd + 1].Character == '.' && tokens[parsedEnd + 2].IsToken && tokens[parsedEnd + 2].Token == Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_ID)
				{
					stringBuilder.Append('.');
					stringBuilder.Append(tokens[parsedEnd + 2].Value);
					parsedEnd += 2;
					return stringBuilder.ToString();
				}
				if (parsedEnd + 1 >= end || !tokens[parsedEnd + 1].IsCharacter || tokens[parsedEnd + 1].Character != '(')
				{
					return stringBuilder.ToString();
				}
				sqlToken = tokens[++parsedEnd];
				stringBuilder.Append(sqlToken.Value);
			}
			// Only '(' may start a character value. Depth tracks nesting, so for '(' '1' ',' '2'
			// ')' the result is "(1,2)" and parsedEnd lands on the closing ')'. Running out of
			// tokens before depth returns to zero throws.
			if (sqlToken.IsCharacter)
			{
				if (sqlToken.Character != '(')
				{
					ThrowUnrecognizedToken(sqlToken);
				}
				int depth = 1;
				while (++parsedEnd < end)
				{
					sqlToken = tokens[parsedEnd];
					if (!sqlToken.IsCharacter)
					{
						stringBuilder.Append(sqlToken.Text);
						continue;
					}
					stringBuilder.Append(sqlToken.Character);
					if (sqlToken.Character == '(')
					{
						depth++;
					}
					else if (sqlToken.Character == ')' && --depth == 0)
					{
						break;
					}
				}
				if (depth > 0)
				{
					throw new ArgumentException("Unexpected end of input");
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// A non-character token such as LIKE or IN gives its Value. Otherwise adjacent character
		/// tokens are joined, so '&gt;' directly followed by '=' gives "&gt;=", while a whitespace
		/// token between them ends the run.
		/// </summary>
		private static string ParseOper(IReadOnlyList<SqlToken> tokens, int start, int end, out int parsedEnd)
		{
			parsedEnd = Parse(tokens, start, end);
			SqlToken sqlToken = tokens[parsedEnd];
			if (!sqlToken.IsCharacter)
			{
				return sqlToken.Value;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(sqlToken.Character);
			while (parsedEnd + 1 < end && tokens[parsedEnd + 1].IsCharacter)
			{
				sqlToken = tokens[++parsedEnd];
				stringBuilder.Append(sqlToken.Character);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The message carries the token text and its Start offset.
		/// </summary>
		private static void ThrowUnrecognizedToken(SqlToken token)
		{
			throw new ArgumentException($"Unrecognized token '{token}' at {token.Start}");
		}
	}
}
