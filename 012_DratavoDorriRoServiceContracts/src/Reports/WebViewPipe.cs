namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The named pipes between the reports service and the WebView2 renderer (010): the service
    /// writes the request to <see cref="DorriRoWebViewServiceRoundTripMessages"/> and reads the
    /// answer from <see cref="DorriRoWebViewServiceHostMessages"/>.
    /// </summary>
    public enum WebViewPipe
    {
        DorriRoWebViewServiceRoundTripMessages,
        DorriRoWebViewServiceHostMessages,
    }
}
