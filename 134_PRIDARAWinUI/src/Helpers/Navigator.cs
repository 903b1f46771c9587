/*
 * Wraps a Frame to navigate forward and back, and records the current page type name in a static
 * property shared by all instances.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Threading.Tasks;

namespace PRIDARA.WinUI.Helpers;

public sealed class Navigator
{
    private Frame _frame;
    private bool _isNavigating = false;
    private readonly TimeSpan _navigationCooldown = TimeSpan.FromMilliseconds(500);
    public static string CurrentPage { get => currentPage; set => currentPage = value; }

    public void Initialize(Frame frame)
    {
        _frame = frame;
    }

    public void Next(Type pageType, object parameter = null, NavigationTransitionInfo transitionInfo = null)
    {
        // Calls made before a frame is set, or during a running navigation and its 500 ms
        // cooldown, are dropped, not queued.
        if (_frame == null || _isNavigating) return;

        _isNavigating = true;
        _frame.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            _frame.Navigate(pageType, parameter, transitionInfo ?? new DrillInNavigationTransitionInfo());
            // Empty string when the frame has no source page type.
            CurrentPage = _frame?.CurrentSourcePageType?.Name ?? "";
            await Task.Delay(_navigationCooldown);
            _isNavigating = false;
        });
    }

    public async Task Back()
    {
        // Does nothing when there is no back entry, so CurrentPage stays unchanged.
        if (_frame?.CanGoBack ?? false)
        {
            _frame?.GoBack();
            await Task.Delay(100);
            CurrentPage = _frame?.CurrentSourcePageType?.Name ?? "";
        }
    }

    private static string currentPage = "";
}
