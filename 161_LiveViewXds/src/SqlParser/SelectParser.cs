/*
 * Tokenizes a SELECT statement, scans it into clauses, and parses the FROM and WHERE clause bodies
 * into LogicalExpression lists. During the scan, identifiers go through ConvertName. ConvertName
 * maps them via KeyNames and records which extra tables a column needs. GetSqlQuery then builds a
 * device query from the base table, those joined tables and From.
 */
using System.Text;
using MobiControl;

namespace LiveView.Xds.SqlParser {
    internal class SelectParser : SqlSelectScanner {
        /// <summary>
        /// Indexes into SqlParsingConfiguration.Tables for columns outside table 0; filled by
        /// ConvertName and cleared on each Parse.
        /// </summary>
        private readonly HashSet<int> joinedTables = [];
        private ICollection<LogicalExpression> fromExpressions = new List<LogicalExpression>();
        private ICollection<LogicalExpression> whereExpressions = new List<LogicalExpression>();

        public SelectParser() : this(new SqlParsingConfiguration()) { }
        public SelectParser(SqlParsingConfiguration sqlParsingConfiguration) {
            SqlParsingConfiguration = sqlParsingConfiguration ?? throw new ArgumentNullException(nameof(sqlParsingConfiguration));
            // SelfCheck runs before NameConverter is attached.
            sqlParsingConfiguration.SelfCheck();
            NameConverter = ConvertName;
        }

        public SqlParsingConfiguration SqlParsingConfiguration { get; }
        public ICollection<LogicalExpression> FromExpressions => fromExpressions;

        public ICollection<LogicalExpression> WhereExpressions => whereExpressions;

        public void Parse(string sql) {
            // Resets all per-statement state so a reused parser does not mix results from earlier
            // statements.
            joinedTables.Clear();
            fromExpressions = new List<LogicalExpression>();
            whereExpressions = new List<LogicalExpression>();
            var tokens = SqlParser.Parse(sql);

            Scan(tokens, 0, out int _);

            var clause = Clauses.FirstOrDefault(t => t.Token == Parser.Tokens.FROM);
            if (clause.Names?.Count > 0) {
                // A FROM body that fails to parse is ignored and leaves FromExpressions empty,
                // whereas a failure in WHERE propagates to the caller.
                try {
                    fromExpressions = [.. LogicalExpression.Parse(SqlParsingConfiguration, tokens, clause.Start, clause.End)];
                } catch (ArgumentException) { }
            }

            clause = Clauses.FirstOrDefault(t => t.Token == Parser.Tokens.WHERE);
            if (clause.Names?.Count > 0) {
                whereExpressions = [.. LogicalExpression.Parse(SqlParsingConfiguration, tokens, clause.Start, clause.End)];
            }
        }

        /// <summary>
        /// Table 0 always starts the table list; each recorded table index adds its entry after a
        /// space. Returns null when From is empty.
        /// </summary>
        public string GetSqlQuery() {
            var tables = new StringBuilder(SqlParsingConfiguration.Tables[0]);
            foreach (var i in joinedTables) {
                tables.Append(' ');
                tables.Append(SqlParsingConfiguration.Tables[i]);
            }

            if (From?.Count > 0)
                return $"SELECT DeviceId FROM {tables} WHERE {From[0]}";
            return null;
        }

        /// <summary>
        /// Returns the mapped column name and records its table when it is not table 0. An unknown
        /// name throws under WhiteList and otherwise returns null.
        /// </summary>
        private string ConvertName(string name) {
            if (SqlParsingConfiguration.KeyNames == null || !SqlParsingConfiguration.KeyNames.TryGetValue(name, out var column)) {
                if (SqlParsingConfiguration.WhiteList) throw new ArgumentException("'" + name + "' is not allowed");
                return null;
            }
            if (column.Table != 0) joinedTables.Add(column.Table);
            return column.Name;
        }
    }
}
