/*
 * Defines an exception for a device check-in that has not completed, with the three usual
 * Exception constructors.
 */
using System;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    [Serializable]
    public class CheckinNotCompletedException : Exception
    {
        public CheckinNotCompletedException()
        {
        }

        public CheckinNotCompletedException(string message) : base(message)
        {
        }

        public CheckinNotCompletedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
