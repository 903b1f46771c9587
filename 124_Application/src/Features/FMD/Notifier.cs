/*
 * Turns device conditions into user notifications by sending SendNotifyUserActions with the
 * caller's config value and a fixed message key. Each send is fire-and-forget: the task is
 * discarded, not awaited.
 */
using Application.Core.XWinTrayBus;
using Application.Features.FMD.Models;
using MediatR;

namespace Application.Features.FMD
{
    public class Notifier(ISender sender)
    {
        private readonly ISender _sender = sender;
        internal void OutOfHome(bool? isHome, int config)
        {
            // Only an explicit false notifies; null and true both return early.
            if (isHome is not false)
                return;

            _ = _sender.Send(new SendNotifyUserActions(new NotifyConfig(config, "fd_out_of_home")));
        }

        internal void BatteryLow(bool isLow, int config)
        {
            if (!isLow)
                return;

            _ = _sender.Send(new SendNotifyUserActions(new NotifyConfig(config, "fd_battery_low")));
        }


        internal void AtRisk(int config)
        {
            _ = _sender.Send(new SendNotifyUserActions(new NotifyConfig(config, "fd_at_risk")));
        }

        internal void Lost(int config)
        {

            _ = _sender.Send(new SendNotifyUserActions(new NotifyConfig(config, "fd_at_lost")));
        }
    }


}
