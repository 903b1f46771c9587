/*
 * Shows database rows in a data grid. Each change to the view model's Switch collection rebuilds
 * the grid's columns and rows from EntityColumns, a list of key/value rows, or shows the no-data
 * border when that list is empty. The page's load and dropdown selection events are forwarded as
 * MediatR requests through the sender.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using CommunityToolkit.WinUI.UI.Controls;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using PRIDARA.WinUI.Components;
using PRIDARA.WinUI.Controllers;
using PRIDARA.WinUI.Events;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.DB;

/// <summary>
/// Serialized with the JSON names tables, current and elements. Elements holds a JSON array as
/// text.
/// </summary>
internal record DatabasePageModel
{
    [JsonPropertyName("tables")]
    public required List<string> EntityNames { get; set; }

    [JsonPropertyName("current")]
    public required string Current { get; set; }

    [JsonPropertyName("elements")]
    public required string Elements { get; set; }

    /// <summary>
    /// Fills every member with an empty value, so Elements starts as the text of an empty JSON
    /// array.
    /// </summary>
    public DatabasePageModel()
    {
        EntityNames = [];
        Current = "";
        Elements = "[]";
    }
}

public sealed partial class DatabasePage
{
    private readonly DatabasePageViewModel _vm;
    private readonly ISender _sender;

    public DatabasePage()
    {
        InitializeComponent();
        _vm = App.Services.GetRequiredService<DatabasePageViewModel>();
        _sender = App.Services.GetRequiredService<ISender>();
        // The handler reads EntityColumns rather than the change arguments, so any change to
        // Switch rebuilds the whole grid.
        _vm.Switch.CollectionChanged += OnCollectionChanged;
    }


    void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {

        var elements = _vm.EntityColumns;

        // With no rows, both the items and the columns are cleared so no stale table stays
        // visible.
        if (elements.Count == 0)
        {
            TableView.ItemsSource = null;
            TableView.Columns.Clear();

            if (NoDataTextBorder.Visibility != Visibility.Visible)
                NoDataTextBorder.Visibility = Visibility.Visible;

            return;
        }

        if (NoDataTextBorder.Visibility != Visibility.Collapsed)
            NoDataTextBorder.Visibility = Visibility.Collapsed;


        // Headers come only from the first row's keys. Values are placed by position, so they line
        // up only when every row has the same keys in the same order.
        var columns = elements.First().Keys.ToList();

        TableView.Columns.Clear();

        for (var i = 0; i < columns.Count; i++)
        {
            // For keys id and name, this builds headers id and name bound to paths [0] and [1].
            TableView.Columns.Add(new DataGridTextColumn
            {
                Header = columns[i],
                Binding = new Binding { Path = new PropertyPath($"[{i}]") }
            });
        }

        // Each row becomes a List<string> so the [i] binding paths index into it.
        var rows = new List<List<string>>();
        rows.AddRange(elements.Select(val => val.Values.ToList()));

        TableView.ItemsSource = rows;
    }

    private async void DatabaseViewLoaded(object sender, RoutedEventArgs e)
    {
        await _sender.Send(new DatabasePageLoadedEvent());
    }

    private async void tables_dropdown_btn_SelectionChanged(object sender, string selectedItem)
    {
        await _sender.Send(new DatabaseRefreshEvent(selectedItem));
    }
}
