/*
 * Parameters for a CSV export of support requests: the file name, optional status and queue
 * filters, a text filter, a sort key, and the columns with translated headers.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    public class SupportRequestCsvGetConfig
    {
        public string FileName { get; set; }
        public SupportRequestStatus? Status { get; set; }
        public string Filter { get; set; }
        public int? QueueId { get; set; }
        public IList<SupportRequestTranslatedColumn> ColumnNames { get; set; }
        public string SortBy { get; set; }
    } 
    
    /// <summary>
    /// A struct, so a list element is copied on read; change an entry by replacing it.
    /// </summary>
    public struct SupportRequestTranslatedColumn
    {
        public SupportRequestSortingNames ColumnId { get; set; }
        public string TranslatedColumn { get; set; }
    }
}
