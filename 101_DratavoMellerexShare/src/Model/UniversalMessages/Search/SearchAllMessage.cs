/*
 * Search body with search text, optional filters and optional Take and Skip paging values.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Search
{
    public class SearchAllMessage : MellerexMessage
    {
        public string SearchText { get; set; }
        public SearchFilter? Filters { get; set; }
        public int? Take { get; set; }
        public int? Skip { get; set; }
    }
}
