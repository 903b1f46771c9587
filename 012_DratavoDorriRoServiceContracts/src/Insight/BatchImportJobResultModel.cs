namespace Dratavo.DorriRo.Service.Contracts.Insight
{
    /// <summary>
    /// When the last batch import steps finished (cook-all and the MobiControl refresh).
    /// </summary>
    public class BatchImportJobResultModel
    {
        public DateTime? BatchCookAllEndTime { get; set; }

        public DateTime? BatchRefreshMcExEndTime { get; set; }
    }
}
