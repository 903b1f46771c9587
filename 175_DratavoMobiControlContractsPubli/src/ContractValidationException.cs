/*
 * Exception for a failed contract validation. The parameterless constructor takes its message from
 * the ValidationMessages resource, and the other constructor uses the caller's text.
 */
using System;
using Dratavo.MobiControl.Contracts.PublicApi.Properties;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    [Serializable]
    public class ContractValidationException : Exception
    {
        public ContractValidationException(string message) : base(message) { }

        public ContractValidationException() : base(ValidationMessages.ContractValidationFailed) {}

    }
}
