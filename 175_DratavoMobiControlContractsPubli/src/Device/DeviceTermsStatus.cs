namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents the terms and conditions acceptance status of a device.
    /// </summary>
    public enum DeviceTermsStatus
    {
        /// <summary>
        /// Not required.
        /// </summary>
        NotRequired = 0,

        /// <summary>
        /// PushToDevice is pending.
        /// </summary>
        PushToDevicePending = 1,

        /// <summary>
        /// User acceptance is pending.
        /// </summary>
        UserAcceptancePending = 2,

        /// <summary>
        /// Device accepted.
        /// </summary>
        Accepted = 3,

        /// <summary>
        /// Device rejected.
        /// </summary>
        Rejected = 4,

        /// <summary>
        /// Device is enrolling.
        /// </summary>
        Enrolling = 5,

        /// <summary>
        /// Static enrollment is pending, has not run yet.
        /// </summary>
        StaticEnrollPending = 6,

        /// <summary>
        /// Static enrollment ran, but user acceptance is pending.
        /// </summary>
        StaticEnrollUserAcceptancePending = 7
    }
}
