using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Models;

namespace Infrastructure.Windows.Actions;

/// <summary>
/// Starts each action whose flag is set; StopAll stops every action.
/// </summary>
internal sealed class ActionDispatcher(FlashAction flash, VibrateAction vibrate, BeepAction beep) : IActionDispatcher
{
    public void ProcessCommand(LostDeviceAction actions)
    {
        if (actions.HasFlag(LostDeviceAction.StopAll))
        {
            flash.Execute(false);
            vibrate.Execute(false);
            beep.Execute(false);
            return;
        }

        if (actions.HasFlag(LostDeviceAction.Flash)) flash.Execute(true);
        if (actions.HasFlag(LostDeviceAction.Vibrate)) vibrate.Execute(true);
        if (actions.HasFlag(LostDeviceAction.Beep)) beep.Execute(true);
    }
}
