/*
 * A WinUI drop-down whose button shows the chosen text. Picking an item in the flyout list copies
 * its string into SelectedItem, which updates the button and raises SelectionChanged. The list
 * source and selection handling are queued on the DispatcherQueue.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.Components;

public sealed partial class DropDownButton
{
    private string _selecteditem = "Select";

    public string SelectedItem
    {
        get => _selecteditem;
        set
        {
            // Equal values exit early, so reassigning the same text neither changes the button nor
            // raises SelectionChanged.
            if (_selecteditem != value)
            {
                _selecteditem = value;
                DropdownBtn.Content = value;
                SelectionChanged?.Invoke(this, value);
            }
        }
    }

    public System.Collections.IEnumerable ItemsSource
    {
        set
        {
            DispatcherQueue.TryEnqueue(
                DispatcherQueuePriority.Normal, () =>
                {
                    DropdownList.ItemsSource = value;
                }
            );
        }
    }

    public DropDownButton()
    {
        InitializeComponent();
    }

    private void dropdown_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        DispatcherQueue.TryEnqueue(
            DispatcherQueuePriority.Normal, () =>
            {
                // A cleared selection is ignored, so SelectedItem keeps its text and the flyout
                // stays open.
                if (DropdownList.SelectedItem is not null)
                {
                    SelectedItem = DropdownList.SelectedItem.ToString() ?? "";
                    FlyoutTables.Hide();
                }
            }
        );
    }

    public event EventHandler<string> SelectionChanged;
}
