namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    using System.ComponentModel.DataAnnotations;
    using Enums.DeviceActions;

    public class LockAction : ActionBase
    {
        public LockAction()
        {
            Action = DeviceAction.Lock;
        }
        
        /// <summary>
        ///     Mobile Phone Number
        /// </summary>
        public string PhoneNumber { get; set; }

        
        public string Message { get; set; }

       
        public bool AutogenerateNewPasscode { get; set; }

        /// <summary>
        ///     Pin (Passcode) the handheld device will be given after the lock
        /// </summary>
        private const string PinValidCharacterPattern = "^[0-9]{6,6}$";
        [RegularExpression(PinValidCharacterPattern)]
        public string Pin { get; set; }
    }
}
