/*
 * A user control that exposes a bindable collection of strings for its markup to display.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using System.Collections.ObjectModel;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class ClosenessInfo : UserControl
{
    public ClosenessInfo()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The property is registered with a default of null, so Items stays null until a collection is
    /// assigned or bound.
    /// </summary>
    public static readonly DependencyProperty ITEMS_PROPERTY =
        DependencyProperty.Register(nameof(Items), typeof(ObservableCollection<string>), typeof(ClosenessInfo), new PropertyMetadata(default));

    public ObservableCollection<string> Items
    {
        get => (ObservableCollection<string>)GetValue(ITEMS_PROPERTY);
        set => SetValue(ITEMS_PROPERTY, value);
    }
}
