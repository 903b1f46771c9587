namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// What the WebView2 renderer is asked to make; it is sent by name over the pipe.
    /// </summary>
    public enum WebViewRequestType
    {
        GenerateReportToPdf,
        FormatTableToCSV,
        FormatCsvForExport,
        FormatCustomCsvForExportRequest,
    }
}
