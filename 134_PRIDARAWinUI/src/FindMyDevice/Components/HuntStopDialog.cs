/*
 * Dialog whose click handler hides it and sets IsOkClicked, which callers read after it closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class HuntStopDialog : ContentDialog
{
    public bool IsOkClicked { get; private set; } = false;
    public HuntStopDialog()
    {
         InitializeComponent();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Hide();
        IsOkClicked = true;
    }
}
