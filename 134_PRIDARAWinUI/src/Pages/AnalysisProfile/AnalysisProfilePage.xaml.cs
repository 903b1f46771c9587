/*
 * Code-behind for the analysis profile page: it gets its view model and the MediatR publisher from
 * App.Services, announces the page load as an event, and goes back on the back button.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PRIDARA.WinUI.Pages.AnalysisProfile;

namespace PRIDARA.WinUI.Pages.AnalysisProfile;

public sealed partial class AnalysisProfilePage : Page
{
    private readonly AnalysisProfilePageViewModel _vm;
    private readonly IPublisher _publisher;

    public AnalysisProfilePage()
    {
        InitializeComponent();
        _vm = App.Services.GetRequiredService<AnalysisProfilePageViewModel>();
        _publisher = App.Services.GetRequiredService<IPublisher>();
    }

    private async void AnalysisProfiletPageLoaded(object sender, RoutedEventArgs e)
    {
        await _publisher.Publish(new AnalysisProfileLoadedEvent());
    }

    private void btn_back_click(object sender, RoutedEventArgs e)
    {
        // Uses the page's own Frame rather than Navigator, so Navigator.CurrentPage is not
        // updated.
        Frame.GoBack();
    }
}
