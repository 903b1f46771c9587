/*
 * Sends user notifications through MediatR for low battery, leaving home, device at risk and
 * device lost. Battery and home alerts each pass their own NotificationGuard, which limits them by
 * a minimum gap in minutes and a maximum count, taken from thresholds given to the Set methods;
 * until those are called, the values are zero, which turns the limits off. Risk and loss alerts
 * are sent with no limiting.
 */
using Application.Core.XWinTrayBus;
using Application.Features.FMD.Models;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Application.Features.FMD.Helpers;

public class RiskNotifier
{
    private readonly ISender _sender;

    private int _batteryFr;
    private int _batteryMax;
    private int _batterySc;
    private int _homeFr;
    private int _homeMax;

    private readonly NotificationGuard _batteryNotifyGuard = new();
    private readonly NotificationGuard _homeNotifyGuard = new();

    public RiskNotifier(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// Does nothing unless isLow is true. The guard is marked only after it allows the alert, so
    /// refused calls neither use up the count nor restart the gap.
    /// </summary>
    internal async Task BatteryLow(int batteryLevel, bool isLow, int config)
    {
        if (!isLow) return;

        var now = DateTimeOffset.Now;
        if (!_batteryNotifyGuard.CanNotify(now, _batteryFr, _batteryMax, _batterySc, batteryLevel)) return;

        _batteryNotifyGuard.MarkNotified(now);
        await Notify(config, FdNotifyMsgType.BATTERY_LOW);
    }

    internal async Task OutOfHome(bool? isHome, int config)
    {
        // Only an explicit false sends an alert; both null and true return at once.
        if (isHome != false) return;

        var now = DateTimeOffset.Now;
        if (!_homeNotifyGuard.CanNotify(now, _homeFr, _homeMax)) return;

        _homeNotifyGuard.MarkNotified(now);
        await Notify(config, FdNotifyMsgType.OUT_OF_HOME);
    }

    internal Task AtRisk(int config) => Notify(config, FdNotifyMsgType.DEVICE_AT_RISK);

    internal Task Lost(int config) => Notify(config, FdNotifyMsgType.DEVICE_AT_LOST);

    private Task Notify(int config, FdNotifyMsgType type) =>
        _sender.Send(new SendNotifyUserActions(new NotifyConfig(config, type)));

    internal void SetBatteryNotificationConfig(
       FdNotificationThreshold threshold)
    {
        _batteryFr = threshold.Frequency;
        _batteryMax = threshold.Maximum;
        _batterySc = threshold.Sc;
    }

    internal void SetHomeNotificationConfig(
        FdNotificationThreshold threshold)
    {
        _homeFr = threshold.Frequency;
        _homeMax = threshold.Maximum;
    }

    internal void ResetBatteryNotification() => _batteryNotifyGuard.Reset();
    internal void ResetHomeNotification() => _homeNotifyGuard.Reset();
}

internal sealed class NotificationGuard
{
    private int _notifyCount;
    private DateTimeOffset _lastNotifyTime;
    private int _lastValue;

    /// <summary>
    /// Checks run in order: count limit, then the gap since the last notice, then the optional drop
    /// rule, and a zero limit or gap skips its check. Example: with sc 5 and a stored value of 40,
    /// a level of 36 is refused and 35 is allowed. An allowed check stores the current value even
    /// if MarkNotified is never called.
    /// </summary>
    public bool CanNotify(
        DateTimeOffset now,
        int frequencyMinutes,
        int maxCount,
        int? sc = null,
        int? currentValue = null)
    {
        if (maxCount > 0 && _notifyCount >= maxCount)
            return false;

        // A default time means no notice has been marked since creation or the last Reset.
        if (_lastNotifyTime != default &&
            frequencyMinutes > 0 &&
            now < _lastNotifyTime.AddMinutes(frequencyMinutes))
            return false;

        if (sc.HasValue && currentValue.HasValue)
        {
            if (_notifyCount > 0 &&
                currentValue > _lastValue - sc.Value)
                return false;

            _lastValue = currentValue.Value;
        }

        return true;
    }

    public void MarkNotified(DateTimeOffset now)
    {
        _lastNotifyTime = now;
        _notifyCount++;
    }

    public void Reset()
    {
        _notifyCount = 0;
        _lastNotifyTime = default;
        _lastValue = 0;
    }
}
