/*
 * Action request for DeviceAction.StartLocationTracking that carries a tracking frequency and
 * duration, each validated by annotations.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Properties;
    using Dratavo.MobiControl.Enums.DeviceActions;

    public class StartTrackingAction : ActionBase
    {
        public StartTrackingAction()
        {
            Action = DeviceAction.StartLocationTracking;
        }
       
        /// <summary>
        /// The value is nullable so that Required can detect an omitted value; Range then demands
        /// at least 1, so 0 or -5 fail while 1 passes. Duration below follows the same rules.
        /// </summary>
        [Required(ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
          ErrorMessageResourceType = typeof(ValidationMessages))]
        [Range(1, int.MaxValue, ErrorMessageResourceName = ResourceKeys.MsgNotInRange, ErrorMessageResourceType = typeof(ValidationMessages))]
        public int? Frequency { get; set; }

        [Required(ErrorMessageResourceName = ResourceKeys.MsgRequiredProperty,
          ErrorMessageResourceType = typeof(ValidationMessages))]
        [Range(1, int.MaxValue, ErrorMessageResourceName = ResourceKeys.MsgNotInRange, ErrorMessageResourceType = typeof(ValidationMessages))]
        public int? Duration { get; set; }

        /// <summary>
        /// A plain flag that stays false unless the caller sets it.
        /// </summary>
        public bool LeaveGpsRadioOn { get; set; }
    }
}
