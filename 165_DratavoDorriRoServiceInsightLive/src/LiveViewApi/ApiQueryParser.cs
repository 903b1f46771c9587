/*
 * Turns a SQL-like query string into a ParsedApiQuery by running SqlParser's select parser and
 * then checking its SELECT, FROM and WHERE parts. A query with no FROM expressions must read from
 * "topics" and yields topic ids taken from WHERE. Any other query must list deviceId or
 * deviceGroup values in FROM and exactly one relTime pair in WHERE, and keeps other WHERE
 * expressions as filters. A lone COUNT(*) in SELECT turns such a device query into a count query.
 * Rejected input throws instead of returning a partial result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;

internal sealed class ApiQueryParser : IApiQueryParser
{
    /// <summary>
    /// Parsing configuration handed to every SelectParser that Parse creates.
    /// </summary>
    private readonly SqlParser.SqlParsingConfiguration _config;

    public ApiQueryParser(SqlParser.SqlParsingConfiguration config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public ParsedApiQuery Parse(string query)
    {
        ArgumentNullException.ThrowIfNull(query);

        var parser = new SqlParser.SelectParser(_config);
        // Double quotes become single quotes before parsing, so "a" and 'a' reach the parser as
        // the same literal.
        parser.Parse(query.Replace('"', '\''));

        var select = parser.Select?.ToList() ?? new List<string>();
        // The COUNT(*) check runs before the query kind is chosen, so COUNT(*) mixed with other
        // columns throws on both paths.
        var hasCount = TryValidateCountQuery(select);

        // With no FROM expressions, only the plain From name list is consulted, and its first
        // entry must be "topics", in any case.
        if (parser.FromExpressions.Count <= 0)
        {
            var fromName = parser.From is { Count: > 0 } ? parser.From[0] : null;
            if (!string.Equals(fromName, "topics", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("from expression not recognised");

            if (hasCount)
                throw new ArgumentException("Invalid query - COUNT(*) is not supported for topic metadata queries");

            return new ParsedApiQuery
            {
                Kind = ParsedQueryKind.TopicMetadata,
                Select = select,
                TopicIds = GetTopicIds(parser.WhereExpressions).ToList()
            };
        }

        // FROM is checked before WHERE, so a query broken in both places reports the FROM error.
        ValidateFrom(parser.FromExpressions, out var deviceIds, out var groupIds);
        ValidateWhere(parser.WhereExpressions, out var filters, out var relTime);

        return new ParsedApiQuery
        {
            Kind = hasCount ? ParsedQueryKind.CountDevices : ParsedQueryKind.DeviceTopics,
            Select = hasCount ? new List<string>() : select,
            DeviceIds = deviceIds.ToList(),
            GroupIds = groupIds.ToList(),
            Filters = filters.ToList(),
            RelTime = relTime.ToList()
        };
    }

    /// <summary>
    /// Collects the device and group ids named in FROM, in query order and with duplicates kept.
    /// Each expression must be a non-negated = or IN on deviceId or deviceGroup.
    /// </summary>
    private static void ValidateFrom(
        ICollection<SqlParser.LogicalExpression> from,
        out IEnumerable<string> deviceIds,
        out IEnumerable<string> groupIds)
    {
        if (from == null || from.Count == 0)
            throw new ArgumentException("Invalid query - the source (FROM) is not specified");

        var devIds = new List<string>();
        var grpIds = new List<string>();

        foreach (var expr in from)
        {
            var isDeviceId = expr.Field.Equals("deviceId", StringComparison.OrdinalIgnoreCase);
            var isDeviceGroup = expr.Field.Equals("deviceGroup", StringComparison.OrdinalIgnoreCase);

            if (!isDeviceId && !isDeviceGroup)
                throw new ArgumentException("Invalid query - FROM supports only dId and dGrp");

            if (expr.Not)
                throw new ArgumentException("Invalid query - NOT is not supported in FROM");

            var value = expr.Value?.Trim();
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Invalid query - FROM contains an empty value");

            if (expr.Operator.Equals("in", StringComparison.OrdinalIgnoreCase))
            {
                if (!value.StartsWith('(') || !value.EndsWith(')'))
                    throw new ArgumentException("Invalid query - IN in FROM must use parentheses");

                // For the value ('a', "b", ) this yields a and b, because quotes are trimmed and
                // empty entries are dropped.
                var items = value
                    .TrimStart('(')
                    .TrimEnd(')')
                    .Split(',')
                    .Select(i => i.Trim().Trim('\'').Trim('"'))
                    .Where(i => !string.IsNullOrWhiteSpace(i));

                if (isDeviceId) devIds.AddRange(items);
                else grpIds.AddRange(items);
            }
            else if (expr.Operator == "=")
            {
                // Surrounding quotes are stripped, so a value made only of quotes, such as '',
                // ends up empty and is rejected.
                value = value.Trim('\'').Trim('"');
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Invalid query - FROM contains an empty value");

                if (isDeviceId) devIds.Add(value);
                else grpIds.Add(value);
            }
            else
            {
                throw new ArgumentException("Invalid query - FROM supports only = and IN for dId and dGrp");
            }
        }

        deviceIds = devIds;
        groupIds = grpIds;
    }

    /// <summary>
    /// Splits WHERE into the single relTime pair and the remaining filter expressions, and throws
    /// when relTime is missing, repeated or malformed.
    /// </summary>
    private static void ValidateWhere(
        ICollection<SqlParser.LogicalExpression> where,
        out IEnumerable<SqlParser.LogicalExpression> filters,
        out IEnumerable<int> relTime)
    {
        if (where == null || where.Count == 0)
            throw new ArgumentException("Invalid query - the relative time (WHERE) is not specified");

        var filterList = new List<SqlParser.LogicalExpression>();
        List<int>? relTimeValue = null;

        foreach (var expr in where)
        {
            if (expr.Field.Equals("relTime", StringComparison.OrdinalIgnoreCase))
            {
                if (expr.Operator != "=")
                    throw new ArgumentException("Invalid query - the relative time (WHERE) is not valid");

                if (relTimeValue != null)
                    throw new ArgumentException("Invalid query - relTime can only be specified once");

                var value = expr.Value?.Trim();
                if (string.IsNullOrWhiteSpace(value) || !value.StartsWith('(') || !value.EndsWith(')'))
                    throw new ArgumentException("Invalid query - relTime must be in the format (<start>,<end>)");

                // For (-60, 0) this gives [-60, 0]. A non-numeric entry makes int.Parse throw a
                // FormatException instead of an ArgumentException.
                relTimeValue = value
                    .TrimStart('(')
                    .TrimEnd(')')
                    .Split(',')
                    .Select(i => int.Parse(i.Trim(), CultureInfo.InvariantCulture))
                    .ToList();

                // The count check runs after parsing, so (1,2,3) and (5) are both rejected here.
                if (relTimeValue.Count != 2)
                    throw new ArgumentException("Invalid query - relTime must contain exactly two values");
            }
            else
            {
                // Device fields are not accepted as filters, so ids can only come from FROM.
                if (expr.Field.Equals("deviceId", StringComparison.OrdinalIgnoreCase) ||
                    expr.Field.Equals("deviceGroup", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid query - dId and dGrp must be specified in FROM");
                }

                filterList.Add(expr);
            }
        }

        // Remove trailing logical operator
        var last = filterList.LastOrDefault();
        if (last != null)
            last.LogicalOperator = default;

        filters = filterList;
        // relTime is still required even when other filters are present.
        relTime = relTimeValue ?? throw new ArgumentException("Invalid query - the relative time (WHERE) is not specified");
    }

    /// <summary>
    /// Gathers ids only from non-negated tId expressions that use IN with a parenthesised list or
    /// use =. Every other WHERE expression is skipped without an error, and duplicate ids are kept.
    /// </summary>
    private static List<int> GetTopicIds(ICollection<SqlParser.LogicalExpression> where)
    {
        if (where.Count == 0)
            throw new ArgumentException("Invalid query - the filter (Where) is not specified");

        var ids = new List<int>();

        foreach (var expr in where)
        {
            var isTopicId = expr.Field.Equals("tId", StringComparison.OrdinalIgnoreCase);

            if (!expr.Not &&
                expr.Operator.Equals("in", StringComparison.OrdinalIgnoreCase) &&
                expr.Value.StartsWith('(') &&
                isTopicId)
            {
                var values = expr.Value.TrimStart('(').TrimEnd(')');
                // For (1, 2) this gives [1, 2], because int.Parse accepts the space around 2. A
                // non-numeric entry throws a FormatException.
                ids.AddRange(values.Split(',').Select(int.Parse));
            }
            else if (!expr.Not && expr.Operator == "=" && isTopicId)
            {
                // An = value is split on commas too, so tId = 4,5 yields 4 and 5 if the parser
                // keeps the whole value.
                ids.AddRange(expr.Value.Split(',').Select(int.Parse));
            }
        }

        return ids;
    }

    /// <summary>
    /// Returns true only when COUNT(*) is the sole SELECT item. A null or empty list returns false,
    /// and COUNT(*) beside other items throws.
    /// </summary>
    private static bool TryValidateCountQuery(IReadOnlyList<string> select)
    {
        if (select == null || select.Count == 0)
            return false;

        if (select.Count == 1)
            return string.Equals(NormalizeItem(select[0]), "count(*)", StringComparison.OrdinalIgnoreCase);

        if (select.Any(item => string.Equals(NormalizeItem(item), "count(*)", StringComparison.OrdinalIgnoreCase)))
            throw new ArgumentException("Invalid query - COUNT(*) must be the only item in SELECT");

        return false;
    }

    /// <summary>
    /// Removing every space lets COUNT( * ) match count(*). Blank items become empty and never
    /// match.
    /// </summary>
    private static string NormalizeItem(string item) =>
        string.IsNullOrWhiteSpace(item) ? string.Empty : item.Replace(" ", string.Empty).Trim();
}
