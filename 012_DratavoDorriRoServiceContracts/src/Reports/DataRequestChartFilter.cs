using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The filters the data request applies to one chart.
    /// </summary>
    public record DataRequestChartFilter
    {
        public DataRequestChartFilter()
        {
        }

        public DataRequestChartFilter(ChartFilters filters)
        {
            Filters = filters;
        }

        public string Id { get; set; }

        public string DataConfigId { get; set; }

        public string ChartId { get; set; }

        public ChartFilters Filters { get; set; }

        /// <summary>
        /// The same filters as <see cref="Filters"/>.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ChartFilters Params
        {
            get => Filters;
            set => Filters = value;
        }
    }

    public record ChartFilters
    {
        public int? MostLeast { get; set; }

        public int? TopN { get; set; }

        public string SortAttribute { get; set; }

        public string SortDirection { get; set; }

        public int? SkipEntries { get; set; }

        public int? TakeEntries { get; set; }

        /// <summary>
        /// How many of the filters are set.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int Count => new object[] { MostLeast, TopN, SortAttribute, SortDirection, SkipEntries, TakeEntries }.Count(v => v != null);

        /// <summary>
        /// The filters that are set, by name.
        /// </summary>
        public Dictionary<string, object> ToDictionary() => new (string Name, object Value)[]
            {
                (nameof(MostLeast), MostLeast), (nameof(TopN), TopN), (nameof(SortAttribute), SortAttribute),
                (nameof(SortDirection), SortDirection), (nameof(SkipEntries), SkipEntries), (nameof(TakeEntries), TakeEntries)
            }.Where(f => f.Value != null).ToDictionary(f => f.Name, f => f.Value);
    }

    /// <summary>
    /// A chart of a dashboard page.
    /// </summary>
    public record DashChartConfig
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string BaselineId { get; set; }
    }
}
