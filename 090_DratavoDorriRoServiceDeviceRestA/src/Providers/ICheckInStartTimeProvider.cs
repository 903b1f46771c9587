namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using System;
    using System.Threading.Tasks;

    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.MobiControl.Client;

    /// <summary>
    /// Provides the start time for check in of a device (used in long polling scenarios).
    /// </summary>
    public interface ICheckInStartTimeProvider
    {
        /// <summary>
        /// Gets the check in compare time (UTC).
        /// </summary>
        /// <param name="deviceId">The device to get the compare time for.</param>
        /// <param name="assumeRoleTokenId">The assume role token to use for requests.</param>
        /// <returns>The check in compare time.</returns>
        Task<DateTime> GetCheckInCompareTime(string deviceId, string assumeRoleTokenId);

        /// <summary>
        /// This exposes the current UTC time through the provider rather than calling
        /// DateTime.UtcNow directly, so code that compares check-in times can be given a controlled
        /// clock.
        /// </summary>
        DateTime GetUtcNow();
    }
}
