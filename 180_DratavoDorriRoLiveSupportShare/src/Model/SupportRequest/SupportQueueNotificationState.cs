/*
 * A byte-sized set of flags that combine with bitwise OR; for example, Sound | Popup is 18. No
 * member is defined for 0.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    [Flags]
    public enum SupportQueueNotificationState : byte
    {
        Notifications = 1,
        Sound = 2,
        AutoAssignment = 4,
        Audible = 8,
        Popup = 16,
        Ringing = 32
    }
}
