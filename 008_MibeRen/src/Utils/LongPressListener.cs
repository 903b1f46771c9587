using System;
using System.Timers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Timer = System.Timers.Timer;

namespace MibeRen.Utils;

/// <summary>
/// Raises LongPressDetected after the target has been held for 500 ms the given number of times
/// (count), with every press inside the durationLimit window. For example, with count 3 and a 5000
/// ms limit, three holds of 500 ms each must happen within 5 s.
/// </summary>
public class LongPressListener
{
    private readonly int _count;
    private readonly Timer _longPressTimer = new(500);
    private readonly Timer _timer;
    private int _pressCount;
    private readonly object _pressLock = new();
    private UIElement _targetElement;

    public LongPressListener(int durationLimit, int count = 1)
    {
        _count = count;
        _timer = new Timer(durationLimit);
        _timer.Elapsed += Timer_Elapsed;
        _longPressTimer.Elapsed += LongPressTimer_Elapsed;
    }

    public event EventHandler LongPressDetected;

    /// <summary>
    ///     Register the events for the long press
    /// </summary>
    /// <param name="element">The target element to attach the events</param>
    public void Attach(UIElement element)
    {
        // Attaching handles one element at a time. Call Detach before attaching another element,
        // or the first one stays hooked.
        _targetElement = element;
        _targetElement.PointerPressed += TargetElement_PointerPressed;
        _targetElement.PointerReleased += TargetElement_PointerReleased;
    }

    /// <summary>
    ///     Unregister the event handlers
    /// </summary>
    public void Detach()
    {
        _targetElement.PointerPressed -= TargetElement_PointerPressed;
        _targetElement.PointerReleased -= TargetElement_PointerReleased;
        _targetElement = null;
    }

    /// <summary>
    ///     Pointer press event handler
    /// </summary>
    /// <param name="sender">element</param>
    /// <param name="e">arguments</param>
    private void TargetElement_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        switch (e.Pointer.PointerDeviceType)
        {
            case PointerDeviceType.Mouse:
            case PointerDeviceType.Touch:
            case PointerDeviceType.Pen:
                //Only react for mouse, touch and pen
                if (_pressCount == 0)
                {
                    _timer.Start();
                }

                _longPressTimer.Start();
                break;
        }
    }

    /// <summary>
    ///     Pointer press event handler
    /// </summary>
    /// <param name="sender">element</param>
    /// <param name="e">arguments</param>
    private void TargetElement_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // Releasing stops the hold timer. A hold shorter than 500 ms adds no count, and the window
        // keeps running between presses once a hold has counted.
        _longPressTimer.Stop();
        if (_pressCount == 0)
        {
            _timer.Stop();
        }
    }

    /// <summary>
    ///     Timeout of press duration elapsed, reset press count to 0
    /// </summary>
    /// <param name="sender">element</param>
    /// <param name="e">arguments</param>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // When the window ends, the partial count is dropped and the user has to start over.
        lock (_pressLock)
        {
            _pressCount = 0;
            _longPressTimer.Stop();
            _timer.Stop();
        }
    }

    /// <summary>
    ///     Interval of long press reached, invoke listener when reach desired count
    /// </summary>
    /// <param name="sender">element</param>
    /// <param name="e">arguments</param>
    private void LongPressTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // The timers raise Elapsed on thread-pool threads, so LongPressDetected is raised off the
        // UI thread, and both change the count under one lock.
        lock (_pressLock)
        {
            _pressCount++;
            _longPressTimer.Stop();
            if (_pressCount != _count)
            {
                return;
            }

            _pressCount = 0;
            _timer.Stop();
        }

        OnLongPressDetected();
    }

    /// <summary>
    ///     Emit click event when long pressed
    /// </summary>
    protected virtual void OnLongPressDetected()
    {
        LongPressDetected?.Invoke(this, EventArgs.Empty);
    }
}
