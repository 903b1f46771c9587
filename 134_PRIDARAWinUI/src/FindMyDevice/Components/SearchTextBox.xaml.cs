/*
 * A search box that debounces typing before running SearchCommand. Each change to SearchText stops
 * a 500 ms DispatcherTimer and restarts it only when the text has at least three characters. When
 * the timer ticks, the command runs with the most recent text. Clearing the box runs the command
 * with an empty string at once. The same handler also shows the search icon only while the box is
 * empty, and hides the hint tooltip once the text is long enough.
 */
using System;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class SearchTextBox : UserControl
{
    private DispatcherTimer _debounceTimer;
    private const int DEBOUNCE_TIME_IN_MILLISECONDS = 500;
    private readonly PRIDARA.WinUI.Helpers.ResourceManager _resourceManager;
    private string _latestSearchText = string.Empty;

    public SearchTextBox()
    {
        InitializeComponent();

        _resourceManager = App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>();
        // One timer serves the whole control, so a search fires only after typing has paused for
        // the full interval.
        _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DEBOUNCE_TIME_IN_MILLISECONDS) };
        _debounceTimer.Tick += OnDebounceTimerTick;
    }

    /// <summary>
    /// Stopping first makes each pause yield one search; the length check repeats the rule applied
    /// when the timer was started.
    /// </summary>
    private void OnDebounceTimerTick(object? sender, object e)
    {
        _debounceTimer.Stop();
        if (!string.IsNullOrWhiteSpace(_latestSearchText) && _latestSearchText.Length >= 3)
        {
            SearchCommand?.Execute(_latestSearchText);
        }
    }
   
    public string SearchText
    {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public ICommand SearchCommand
    {
        get => (ICommand)GetValue(SearchCommandProperty);
        set => SetValue(SearchCommandProperty, value);
    }

    public Visibility IsSearchIconVisible
    {
        get => SearchIcon.Visibility;
        set => SearchIcon.Visibility = value;
    }

    public string PlaceHolderText
    {
        get => SearchBox.PlaceholderText;
        // As with the header, the getter returns the looked-up text, not the key.
        set => SearchBox.PlaceholderText = _resourceManager.Get(value);
    }

    public Visibility IsSearchTooltipVisible
    {
        get => search_tooltip.Visibility;
        set => search_tooltip.Visibility = value;
    }

    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register(
            nameof(SearchText), typeof(string), typeof(SearchTextBox),
            new PropertyMetadata(string.Empty, OnSearchTextChanged));

    public static readonly DependencyProperty SearchCommandProperty =
        DependencyProperty.Register(
            nameof(SearchCommand), typeof(ICommand), typeof(SearchTextBox),
           null);

    private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SearchTextBox control) return;

        // A null value counts as empty, so it takes the reset path below.
        var text = e.NewValue as string ?? string.Empty;

        control.IsSearchIconVisible = string.IsNullOrWhiteSpace(text) ? Visibility.Visible : Visibility.Collapsed;

        // Stored before the timer restarts, because the tick reads this field rather than the
        // property.
        control._latestSearchText = text;

        control._debounceTimer.Stop(); // cancel any pending search
        if (string.IsNullOrWhiteSpace(text))
        {
            // empty text -> immediate reset
            control.SearchCommand?.Execute(string.Empty);
            control.search_tooltip.Visibility = Visibility.Visible;
            return;
        }

        // Shorter text leaves the timer stopped, so any earlier pending search is dropped: typing
        // "abc" starts it, but deleting back to "ab" only shows the tooltip.
        if( text.Length >= 3)
        {
            control._debounceTimer.Start(); // start debounce timer
            control.search_tooltip.Visibility = Visibility.Collapsed;
        }
        else
        {
            control.search_tooltip.Visibility = Visibility.Visible;
        }
    }
}
