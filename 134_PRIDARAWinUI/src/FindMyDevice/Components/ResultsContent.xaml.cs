/*
 * A user control that shows a header and a hosted content element. The header setter takes a key
 * and shows the text the resource manager returns for it. ContentView is a dependency property, so
 * it can be set or bound from XAML.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class ResultsContent : UserControl
{
    private readonly PRIDARA.WinUI.Helpers.ResourceManager _resourceManager;

    public ResultsContent()
    {
        InitializeComponent();
        _resourceManager = App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>();
    }

    public string Header
    {
        get => InfoHeader.Text;
        // The getter returns the looked-up text shown in the header, not the key that was
        // assigned.
        set => InfoHeader.Text = _resourceManager.Get(value);
    }

    public static readonly DependencyProperty CONTENT_VIEW_PROPERTY =
      DependencyProperty.Register(
        nameof(ContentView), typeof(UIElement), typeof(ResultsContent),
        new PropertyMetadata(null));

    public UIElement ContentView
    {
        get => (UIElement)GetValue(CONTENT_VIEW_PROPERTY);
        set => SetValue(CONTENT_VIEW_PROPERTY, value);
    }
}
