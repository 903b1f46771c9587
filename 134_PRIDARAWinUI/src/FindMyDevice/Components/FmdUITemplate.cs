/*
 * A reusable page frame. Header texts are looked up as keys through the ResourceManager, any
 * content is hosted in a content presenter, and ActionTile items are exposed as a bindable
 * dependency property.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class FmdUITemplate : UserControl
{
    private readonly ResourceManager _resourceManager;

    public string HeaderSub
    {
        get => HeaderSubText.Text;
        // The getter returns the displayed text with its "- " prefix and resolved string, not the
        // key that was assigned.
        set => HeaderSubText.Text = "- " + _resourceManager.Get(value);
    }

    public string SubHeader
    {
        get => SubHeaderText.Text;
        set => SubHeaderText.Text = _resourceManager.Get(value);
    }

    public object ContentView
    {
        get => contentPresenter.Content;
        set => contentPresenter.Content = value;
    }

    public ObservableCollection<ActionTile> Actions
    {
        get => (ObservableCollection<ActionTile>)GetValue(ACTIONS_PROPERTY);
        set => SetValue(ACTIONS_PROPERTY, value);
    }

    // Using a DependencyProperty as the backing store for Actions.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ACTIONS_PROPERTY =
        DependencyProperty.Register("Actions", typeof(ObservableCollection<ActionTile>),
            typeof(FmdUITemplate),
            new PropertyMetadata(new ObservableCollection<ActionTile>()));

    public FmdUITemplate()
    {
        _resourceManager = App.Services.GetRequiredService<ResourceManager>();
        InitializeComponent();
        // The metadata default is one collection shared by every instance, so each control assigns
        // its own empty collection here.
        Actions = [];
    }
}
