/*
 * Turns pointer holds on one element into a LongPressDetected event. A hold counts once the
 * pointer stays down for 500 ms. The event fires when the required number of holds all land within
 * one window of durationLimit milliseconds, which opens at the first press of a sequence. The
 * pointer handlers start and stop two timers, and the timers' Elapsed handlers change the shared
 * press count.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using System;
using System.Timers;

namespace PRIDARA.WinUI.Helpers;

public class LongPressListener
{
    private readonly System.Timers.Timer longPressTimer = new(500);
    private readonly System.Timers.Timer timer;
    private UIElement targetElement;
    private int pressCount;
    private readonly int requiredPressCount;
    private readonly object pressLock = new();
    public event EventHandler LongPressDetected;

    public LongPressListener(int durationLimit, int count = 1)
    {
        requiredPressCount = count;
        // Runs once per window; when it elapses, any partial count is discarded.
        timer = new System.Timers.Timer(durationLimit)
        {
            AutoReset = false
        };

        timer.Elapsed += Timer_Elapsed;
        longPressTimer.Elapsed += LongPressTimer_Elapsed;
    }

    public void Attach(UIElement element)
    {
        // Only one element is listened to at a time; attaching again unhooks the previous one.
        if (targetElement != null)
        {
            Detach();
        }

        targetElement = element;
        targetElement.PointerPressed += TargetElement_PointerPressed;
        targetElement.PointerReleased += TargetElement_PointerReleased;
    }

    public void Detach()
    {
        if (targetElement != null)
        {
            targetElement.PointerPressed -= TargetElement_PointerPressed;
            targetElement.PointerReleased -= TargetElement_PointerReleased;
            targetElement = null;
        }
    }

    protected virtual void OnLongPressDetected()
    {
        LongPressDetected?.Invoke(this, EventArgs.Empty);
    }

    private void TargetElement_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (IsPointerValid(e.Pointer.PointerDeviceType))
        {
            // The window starts only on the first press of a sequence, so later presses must fit
            // into the time that is left.
            if (pressCount == 0)
            {
                timer.Start();
            }

            longPressTimer.Start();
        }
    }

    private void TargetElement_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // Releasing before 500 ms cancels the current hold; once a hold has counted, the window
        // keeps running between presses.
        longPressTimer.Stop();
        // With count 2, once a first hold has counted, releasing leaves the window running, so a
        // second 500 ms hold before the window ends raises the event.
        if (pressCount == 0)
        {
            timer.Stop();
        }
    }

    /// <summary>
    /// Both timers raise Elapsed on thread-pool threads, not the UI thread, so they change the
    /// count under one lock.
    /// </summary>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        lock (pressLock)
        {
            pressCount = 0;
            longPressTimer.Stop();
        }
    }

    private void LongPressTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        lock (pressLock)
        {
            pressCount++;
            longPressTimer.Stop();

            if (pressCount != requiredPressCount)
            {
                return;
            }

            pressCount = 0;
            timer.Stop();
        }

        // Raised outside the lock on a timer thread, so handlers that touch UI must marshal back
        // to the dispatcher.
        OnLongPressDetected();
    }

    private static bool IsPointerValid(PointerDeviceType deviceType)
    {
        return deviceType switch
        {
            PointerDeviceType.Mouse or PointerDeviceType.Pen or PointerDeviceType.Touch
            => true,
            _ => false,
        };
    }
}
