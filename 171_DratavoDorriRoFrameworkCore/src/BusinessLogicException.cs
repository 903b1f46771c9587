using System;
using System.Globalization;

namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// A broken business rule, told apart by its error code; the message is the template filled with the parameters.
    /// </summary>
    public class BusinessLogicException : Exception
    {
        public Guid ErrorCode { get; }

        public string MessageTemplate { get; }

        public string[] ErrorMessageParameters { get; }

        public BusinessLogicException(Guid errorCode, string messageTemplate, params string[] errorMessageParameters)
            : base(string.Format(CultureInfo.InvariantCulture, messageTemplate, errorMessageParameters ?? []))
        {
            ErrorCode = errorCode;
            MessageTemplate = messageTemplate;
            ErrorMessageParameters = errorMessageParameters ?? [];
        }
    }
}
