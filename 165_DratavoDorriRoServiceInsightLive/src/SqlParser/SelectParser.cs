/*
 * Pulls the conditions of a SELECT statement's FROM and WHERE clauses into LogicalExpression lists
 * and builds query text from the configured tables. Parse tokenizes the SQL, lets the base scanner
 * record the clauses, and then parses each clause's token range. Identifiers met during scanning
 * go through KeyNameConverter, which records the nested tables that GetSqlQuery later appends
 * after the first table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{

	internal class SelectParser : SqlSelectScanner
	{
        public SelectParser() : this(new SqlParsingConfiguration())
        {
        }

		/// <summary>
		/// Holds indexes into SqlParsingConfiguration.Tables, collected by KeyNameConverter and
		/// cleared on each Parse.
		/// </summary>
		private readonly HashSet<int> _nestedTables = new HashSet<int>();

		private ICollection<LogicalExpression> _fromExpressions = new List<LogicalExpression>();

		private ICollection<LogicalExpression> _whereExpressions = new List<LogicalExpression>();

		public SelectParser(SqlParsingConfiguration sqlParsingConfiguration)
		{
			SqlParsingConfiguration = sqlParsingConfiguration ?? throw new ArgumentNullException("sqlParsingConfiguration");
			sqlParsingConfiguration.SelfCheck();
			base.NameConverter = KeyNameConverter;
		}

		public SqlParsingConfiguration SqlParsingConfiguration { get; }

		public ICollection<LogicalExpression> FromExpressions => _fromExpressions;

		public ICollection<LogicalExpression> WhereExpressions => _whereExpressions;

		public void Parse(string sql)
		{
			// All state is reset first, so results never carry over between calls.
			_nestedTables.Clear();
			_fromExpressions = new List<LogicalExpression>();
			_whereExpressions = new List<LogicalExpression>();
			IReadOnlyList<SqlToken> tokens = SqlParser.Parse(sql);
			Scan(tokens, 0, out var end);
			var fromClause = base.Clauses.FirstOrDefault(c => c.Item1 == Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_FROM);
			if (fromClause.Item2?.Count > 0)
			{
				// A malformed FROM clause is ignored: ToList throws before the assignment, which
				// leaves FromExpressions as the empty list created above. WHERE errors, by
				// contrast, reach the caller.
				try
				{
					_fromExpressions = LogicalExpression.Parse(SqlParsingConfiguration, tokens, fromClause.Item3, fromClause.Item4).ToList();
				}
				catch (ArgumentException)
				{
				}
			}
			var whereClause = base.Clauses.FirstOrDefault(c => c.Item1 == Microsoft.SqlServer.Management.SqlParser.Parser.Tokens.TOKEN_WHERE);
			if (whereClause.Item2?.Count > 0)
			{
				_whereExpressions = LogicalExpression.Parse(SqlParsingConfiguration, tokens, whereClause.Item3, whereClause.Item4).ToList();
			}
		}

		/// <summary>
		/// Starts with Tables[0] and appends each recorded nested table after a space; it returns
		/// null when From has no items.
		/// </summary>
		public string GetSqlQuery()
		{
			StringBuilder stringBuilder = new StringBuilder(SqlParsingConfiguration.Tables[0]);
			foreach (int nestedTable in _nestedTables)
			{
				stringBuilder.Append(' ');
				stringBuilder.Append(SqlParsingConfiguration.Tables[nestedTable]);
			}
			if (!(From?.Count > 0))
			{
				return null;
			}
			return $"SELECT DeviceId FROM {stringBuilder} WHERE {From[0]}";
		}

		/// <summary>
		/// Maps an identifier through KeyNames. A match with a non-zero Table records that table
		/// for GetSqlQuery; an unknown name throws under WhiteList and otherwise returns null.
		/// </summary>
		private string KeyNameConverter(string name)
		{
			if (SqlParsingConfiguration.KeyNames == null || !SqlParsingConfiguration.KeyNames.TryGetValue(name, out var value))
			{
				if (SqlParsingConfiguration.WhiteList)
				{
					throw new ArgumentException("'" + name + "' is not allowed");
				}
				return null;
			}
			if (value.Table != 0)
			{
				_nestedTables.Add(value.Table);
			}
			return value.Name;
		}
	}
}
