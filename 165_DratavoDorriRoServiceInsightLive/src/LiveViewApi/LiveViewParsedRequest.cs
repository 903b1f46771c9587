using System.Dynamic;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    /// <summary>
    ///     Holds the parsed result of a single LiveView query string.
    /// </summary>
    internal sealed class LiveViewParsedRequest
    {
        /// <summary>
        ///     The kind of data this query requests: full topic records or scalar metadata.
        /// </summary>
        public ParsedQueryKind Kind { get; init; }

        /// <summary>
        ///     Gets or sets the list of topic field codes (e.g. "acu","btp") specified via the from clause in the query.
        /// </summary>
        public List<string> TopicFields { get; init; } = [];

        /// <summary>
        ///     Gets or sets the list of topic field unique IDs specified via the from clause in the query.
        /// </summary>
        public List<int> TopicIds { get; init; } = [];

        /// <summary>
        ///     Gets or sets the topic entities retrieved or constructed for this query, typically used for parsing and construction purposes.
        /// </summary>
        public List<SqlParsingConfiguration.TopicEntity> Topics { get; init; } = [];

        /// <summary>
        ///     Gets or sets the list of logical filters for the topics.
        /// </summary>
        public List<LogicalExpression> Filters { get; init; } = [];

        /// <summary>
        ///     Gets or sets the collection of device IDs associated with the user session or request.
        /// </summary>
        public List<string> DeviceIds { get; init; } = [];

        /// <summary>
        ///     Gets or sets the collection of group IDs associated with the user session or request.
        /// </summary>
        public List<string> GroupIds { get; init; } = [];

        /// <summary>
        ///     Gets or sets the list of timestamps or epoch values referenced in the query
        /// </summary>
        public List<int> RelTime { get; init; } = [];

        /// <summary>
        ///     Indicates whether localaddr is included in the query
        /// </summary>
        public bool IncludeLocaddr { get; init; }

        /// <summary>
        ///  Indicates whether online status is included in the query
        /// </summary>
        public bool IncludeOnlineStatus { get; init; }

        /// <summary>
        ///     Builds a dynamic object representing the full filter payload,
        ///     ready to be serialised to JSON.
        /// </summary>
        public object BuildFilterPayload()
        {
            // ExpandoObject keeps the members in the order they are added, so a serialiser that
            // walks it as a dictionary writes the keys as flt, dLst, dGrp, relTime.
            dynamic payload = new ExpandoObject();
            // The Filters list is assigned by reference, so changes made to Filters after this
            // call also show up in the returned payload until it is serialised.
            payload.flt = Filters;
            // An empty DeviceIds list gives an empty string, not null; for example ["d1","d2"]
            // becomes "d1,d2". The IDs are not escaped, so an ID that itself holds a comma cannot
            // be told apart once joined.
            payload.dLst = string.Join(",", DeviceIds);
            payload.dGrp = string.Join(",", GroupIds);
            // RelTime stays a list rather than a joined string, unlike the device and group
            // scopes.
            payload.relTime = RelTime;
            return payload;
        }
    }
}
