using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The settings of a table element: its columns, sorting and row limits.
    /// </summary>
    public record TableAttributes
    {
        public string Name { get; set; }

        public List<TableColumn> Columns { get; set; } = new();

        public List<TableColumn> SortAttributes { get; set; } = new();

        public string SortDirection { get; set; }

        public int? MostLeast { get; set; }

        public int? TopN { get; set; }
    }

    public record TableColumn
    {
        public string Id { get; set; }
    }
}
