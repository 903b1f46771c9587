/*
 * Drives the top bar's title, back button and icon, and each setter raises its change through the
 * dispatcher queue. The back button state comes from the Frame passed to SetFrame and is refreshed
 * on each navigation of that frame.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MibeRen.Views.Pages;

namespace MibeRen.ViewModels;

internal class TopBarViewModel : ChangableViewModel
{
    private Frame Frame;

    public TopBarViewModel(DispatcherQueue queue) : base(queue)
    {
    }

    public string Title { get; private set; } = "";

    private bool CanGoBack => Frame?.CanGoBack ?? false;

    public Visibility BackButtonVisibility
    {
        // Visible only when the frame has back history and is not showing MainPage; before any
        // frame is set it stays collapsed.
        get { return CanGoBack && Frame?.CurrentSourcePageType != typeof(MainPage) ? Visibility.Visible : Visibility.Collapsed; }
    }

    /// <summary>
    /// Starts as Visible, the enum's default value, until SetDratavoIconVisibility is called.
    /// </summary>
    public Visibility DratavoIconVisibility { get; private set; }

    public void SetFrame(Frame frame)
    {
        this.Frame = frame;

        frame.Navigated += Frame_Navigated;
        OnPropertyChanged(nameof(BackButtonVisibility));

    }

    public void SetTitle(string title){
        Title = title;
        OnPropertyChanged(nameof(Title));
    }

    public void SetDratavoIconVisibility(bool isVisible)
    {
        DratavoIconVisibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        OnPropertyChanged(nameof(DratavoIconVisibility));
    }

    private void Frame_Navigated(object sender, NavigationEventArgs e)
    {
        OnPropertyChanged(nameof(BackButtonVisibility));
    }
}
