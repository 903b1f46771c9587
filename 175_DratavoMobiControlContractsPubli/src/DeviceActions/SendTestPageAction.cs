/*
 * Action request for DeviceAction.PrintTestPage with three label flags, all false unless set.
 */
using Dratavo.MobiControl.Contracts.PublicApi.Annotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using Enums.DeviceActions;

    public class SendTestPageAction : ActionBase
    {
        public SendTestPageAction()
        {
            Action = DeviceAction.PrintTestPage;
        }

        public bool ConfigurationLabel { get; set; }

        public bool NetworkConfigurationLabel { get; set; }

        /// <summary>
        /// The group attribute names all three flags, so its rule covers them together even though
        /// it is attached only to DirectoryLabel.
        /// </summary>
        [PropertyGroupRequired(true, "ConfigurationLabel", "NetworkConfigurationLabel", "DirectoryLabel")]
        public bool DirectoryLabel { get; set; }

        
    }
}
