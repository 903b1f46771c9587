using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports
{
    /// <summary>
    /// Renders a report page (PDF, CSV) through the WebView2 renderer.
    /// </summary>
    public interface IWebView2Service
    {
        Task<string> Start(WebViewRequestType request, string report, ReportScheduleDefinition scheduleDefinition, string chartData, string url);
    }
}
