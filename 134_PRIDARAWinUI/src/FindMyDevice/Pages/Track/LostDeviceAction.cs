/*
 * Each flag is a distinct bit, so actions combine; None is 0.
 */
using System;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Track;

[Flags]
public enum LostDeviceAction
{
    None   = 0,
    Flash  = 1,
    Vibrate= 2,
    Beep   = 4,
    StopAll= 8
}
