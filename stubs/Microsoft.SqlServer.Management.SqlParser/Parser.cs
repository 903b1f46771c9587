// Stand-in for Microsoft.SqlServer.Management.SqlParser (not served here): the Parser namespace's Scanner,
// ParseOptions and Tokens as the live-view SQL parser (165) calls them. A small T-SQL tokenizer:
// single characters come back as their character code (< 0x80), words and literals as Tokens codes (>= 0x80),
// whitespace runs and -- comments are passed over (the callers join tokens with a space where the text has a gap),
// and EOF (128) at the end of input.
using System;
using System.Collections.Generic;

namespace Microsoft.SqlServer.Management.SqlParser.Parser
{
    /// <summary>Token codes. The numeric codes the callers name directly are kept as given by them.</summary>
    public enum Tokens
    {
        EOF = 128,
        TOKEN_STRING = 139,
        TOKEN_INTEGER = 140,
        TOKEN_ID = 171,
        TOKEN_NUMERIC = 178,
        TOKEN_LIKE = 184,
        TOKEN_IN = 186,
        TOKEN_IS = 188,
        TOKEN_NULL = 247,
        TOKEN_BETWEEN = 255,
        TOKEN_VARIABLE = 260,
        TOKEN_OPERATOR = 262,
        LEX_END_OF_LINE_COMMENT = 269,
        TOKEN_TRUE = 324,
        TOKEN_FALSE = 350,
        TOKEN_AND = 400,
        TOKEN_OR = 401,
        TOKEN_NOT = 402,
        TOKEN_SELECT = 410,
        TOKEN_FROM = 411,
        TOKEN_WHERE = 412,
        TOKEN_KEYWORD = 420,
        LEX_WHITE = 1003,
    }

    public class ParseOptions
    {
    }

    public class Scanner
    {
        private static readonly Dictionary<string, Tokens> s_keywords = new(StringComparer.OrdinalIgnoreCase)
        {
            ["AND"] = Tokens.TOKEN_AND, ["OR"] = Tokens.TOKEN_OR, ["NOT"] = Tokens.TOKEN_NOT,
            ["SELECT"] = Tokens.TOKEN_SELECT, ["FROM"] = Tokens.TOKEN_FROM, ["WHERE"] = Tokens.TOKEN_WHERE,
            ["LIKE"] = Tokens.TOKEN_LIKE, ["IN"] = Tokens.TOKEN_IN, ["IS"] = Tokens.TOKEN_IS, ["NULL"] = Tokens.TOKEN_NULL,
            ["BETWEEN"] = Tokens.TOKEN_BETWEEN, ["TRUE"] = Tokens.TOKEN_TRUE, ["FALSE"] = Tokens.TOKEN_FALSE,
            ["GROUP"] = Tokens.TOKEN_KEYWORD, ["ORDER"] = Tokens.TOKEN_KEYWORD, ["BY"] = Tokens.TOKEN_KEYWORD,
            ["HAVING"] = Tokens.TOKEN_KEYWORD, ["JOIN"] = Tokens.TOKEN_KEYWORD, ["UNION"] = Tokens.TOKEN_KEYWORD,
            ["INSERT"] = Tokens.TOKEN_KEYWORD, ["UPDATE"] = Tokens.TOKEN_KEYWORD, ["DELETE"] = Tokens.TOKEN_KEYWORD,
            ["DROP"] = Tokens.TOKEN_KEYWORD, ["EXEC"] = Tokens.TOKEN_KEYWORD, ["INTO"] = Tokens.TOKEN_KEYWORD,
        };

        private string m_Source = string.Empty;
        private int m_Position;

        public Scanner(ParseOptions options)
        {
        }

        public void SetSource(string source, int offset)
        {
            m_Source = source ?? string.Empty;
            m_Position = offset;
        }

        /// <summary>
        /// Returns the next token code; start and end are the inclusive character positions of its text.
        /// </summary>
        public int GetNext(ref int startPositionCurrentLine, out int start, out int end, out bool isPairMatch, out bool isExecAutoParamHelp)
        {
            isPairMatch = false;
            isExecAutoParamHelp = false;
            string s = m_Source;
            int p = m_Position;
            while (p < s.Length && (char.IsWhiteSpace(s[p]) || (s[p] == '-' && p + 1 < s.Length && s[p + 1] == '-')))
            {
                if (s[p] == '-')
                {
                    while (p < s.Length && s[p] != '\n') p++;
                    continue;
                }

                if (s[p] == '\n') startPositionCurrentLine = p + 1;
                p++;
            }

            start = p;
            if (p >= s.Length)
            {
                end = p;
                return (int)Tokens.EOF;
            }

            char c = s[p];
            Tokens token;
            if (c == '\'' || c == '"')
            {
                p++;
                while (p < s.Length)
                {
                    if (s[p] == c)
                    {
                        if (p + 1 < s.Length && s[p + 1] == c) { p += 2; continue; }
                        break;
                    }
                    p++;
                }
                if (p >= s.Length) throw new ArgumentException($"Unclosed quotation mark at {start}");
                p++;
                token = Tokens.TOKEN_STRING;
            }
            else if (char.IsDigit(c))
            {
                while (p < s.Length && char.IsDigit(s[p])) p++;
                token = Tokens.TOKEN_INTEGER;
                if (p + 1 < s.Length && s[p] == '.' && char.IsDigit(s[p + 1]))
                {
                    p++;
                    while (p < s.Length && char.IsDigit(s[p])) p++;
                    token = Tokens.TOKEN_NUMERIC;
                }
            }
            else if (c == '@')
            {
                p++;
                while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_')) p++;
                token = Tokens.TOKEN_VARIABLE;
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_' || s[p] == '#' || s[p] == '$')) p++;
                token = s_keywords.TryGetValue(s.Substring(start, p - start), out var keyword) ? keyword : Tokens.TOKEN_ID;
            }
            else
            {
                m_Position = p + 1;
                end = p;
                return c < 0x80 ? c : (int)Tokens.TOKEN_OPERATOR;
            }

            m_Position = p;
            end = p - 1;
            return (int)token;
        }
    }
}
