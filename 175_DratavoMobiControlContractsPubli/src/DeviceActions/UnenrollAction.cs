/*
 * Action request for DeviceAction.Unenroll with a RevokeCertificates flag that stays false unless
 * the caller sets it.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class UnenrollAction : ActionBase
    {
        public UnenrollAction()
        {
            Action = DeviceAction.Unenroll;
        }
        public bool RevokeCertificates { get; set; }

    }
}
