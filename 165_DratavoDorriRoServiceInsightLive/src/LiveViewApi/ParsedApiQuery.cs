using System.Collections.Generic;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    /// <summary>
    /// What ApiQueryParser read from a query string, before ApiRequestBuilder resolves its topics.
    /// </summary>
    internal sealed class ParsedApiQuery
    {
        public ParsedQueryKind Kind { get; init; }

        public List<string> Select { get; init; }

        public List<int> TopicIds { get; init; }

        public List<string> DeviceIds { get; init; }

        public List<string> GroupIds { get; init; }

        public List<LogicalExpression> Filters { get; init; }

        public List<int> RelTime { get; init; }
    }
}
