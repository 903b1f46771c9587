/*
 * A token over a SQL string. Type values below 0x80 are single characters, and values at or above
 * it are parser Tokens values.
 */
using System;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    internal class SqlToken
    {
        public SqlToken(string sql, int type, int start, int end)
        {
            Sql = sql ?? throw new ArgumentNullException(nameof(sql));
            Type = type;
            Start = start;
            End = end;
        }
        public string Sql { get; }
        public int Type { get; }
        public int Start { get; }
        public int End { get; }
        public bool IsToken => Type >= 0x80;
        public bool IsCharacter => Type < 0x80;
        public Tokens Token => (Tokens)Type;
        public char Character => (char)Type;

        /// <summary>
        /// Start and End are both inclusive: Start 7 and End 9 give three characters.
        /// </summary>
        public string Text => Sql.Substring(Start, End - Start + 1);
        public string Value
        {
            get
            {
                if (IsToken && Token == Tokens.TOKEN_STRING)
                    return Text.Trim('\'').Trim('"');
                return Text;
            }
        }
        public override string ToString()
        {
            return IsToken ? $"Type: {Token}, Text: '{Text}'" : $"Char: {Character}";
        }
    }
}
