/*
 * When the page's Loaded event fires, it publishes a data-less MediatR notification, and its
 * handler writes an IPC message of kind "xtsocket_msg" to the pipe server obtained by injection.
 * The page gets its view model and publisher from App.Services in the constructor. The record
 * groups device and battery readings but is not used by the other code here.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.XTSocket;

/// <summary>
/// Carries no data; publishing it only serves to trigger the handler below.
/// </summary>
internal record XTSocketPageLoadedEvent : INotification;

internal class XTSocketPageLoadedEventHandler : INotificationHandler<XTSocketPageLoadedEvent>
{
    private readonly DorriRoUiPipeServer _ipc;

    public XTSocketPageLoadedEventHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    /// <summary>
    /// Sends a message with only Kind set and passes the cancellation token through to the pipe
    /// write.
    /// </summary>
    public async Task Handle(XTSocketPageLoadedEvent notification, CancellationToken cancellationToken)
    {

        var ipc_msg = new IpcMessage
        {
            Kind = "xtsocket_msg"
        };

        await _ipc.Write(ipc_msg, cancellationToken);
    }
}

internal record XTSocketModel
{
    /// <summary>
    /// Every property is required, so an object initializer must set each one and these defaults
    /// are overwritten at creation.
    /// </summary>
    public required bool IsAuthenticated { get; set; } = false;
    public required string Id { get; set; } = string.Empty;
    public required string DeviceManufacturer { get; set; } = string.Empty;
    public required string SerialNo { get; set; } = string.Empty;
    public required string Mfd { get; set; } = string.Empty;
    public required string PartNo { get; set; } = string.Empty;
    public required int Health { get; set; } = -1;
    public required int CycleCount { get; set; } = -1;
    public required int RatedCapacity { get; set; } = -1;
    public required int CurrentCapacity { get; set; } = -1;
    public required int CurrentCharge { get; set; } = -1;
    public required int Level { get; set; } = -1;
}
public sealed partial class XTSocketPage : Page
{
    private readonly XTSocketPageViewModel _vm;
    private readonly IPublisher _publisher;

    public XTSocketPage()
    {
        InitializeComponent();
        _vm = App.Services.GetRequiredService<XTSocketPageViewModel>();
        // The cached instance is reused across navigations, so the constructor runs once while
        // Loaded can fire again on each return, sending the message again.
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;
        _publisher = App.Services.GetRequiredService<IPublisher>();
    }
    private async void XTSocketPageLoaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        await _publisher.Publish(new XTSocketPageLoadedEvent());
    }

    void btn_back_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        this.Frame.GoBack();
    }

}
