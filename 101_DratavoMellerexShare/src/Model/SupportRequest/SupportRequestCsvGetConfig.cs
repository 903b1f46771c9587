/*
 * Options for exporting support requests to CSV: file name, filters, sort key and the columns to
 * write.
 */
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public class SupportRequestCsvGetConfig
    {
        public string FileName { get; set; }
        public SupportRequestStatus? Status { get; set; }
        public string Filter { get; set; }
        public int? QueueId { get; set; }
        public IList<SupportRequestTranslatedColumn> ColumnNames { get; set; }
        /// <summary>
        /// Unlike the paged query config, the sort key here is a plain string.
        /// </summary>
        public string SortBy { get; set; }
    }

    /// <summary>
    /// Pairs a sortable column id with its translated header text; as a struct, each copy is an
    /// independent value.
    /// </summary>
    public struct SupportRequestTranslatedColumn
    {
        public SupportRequestSortingNames ColumnId { get; set; }
        public string TranslatedColumn { get; set; }
    }
}
