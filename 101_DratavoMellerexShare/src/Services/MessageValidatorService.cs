/*
 * Validates messages through their own Validate method and logs each error message found.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dratavo.Mellerex.Share.Services
{
    public class MessageValidatorService : IMessageValidatorService
    {
        private readonly ILogger<MessageValidatorService> _logger;

        public MessageValidatorService(ILogger<MessageValidatorService> logger)
        {
            _logger = logger;
        }

        public bool IsValid<T>(T message) where T : IMessageValidator
        {
            // Goes through GetErrors, so invalid messages are logged here as well.
            return !GetErrors(message).Any();
        }
        public IEnumerable<ValidationResult> GetErrors<T>(T message) where T : IMessageValidator
        {
           // Validate is called with a null context; the results are materialized once, so logging
           // and the caller's enumeration see the same list.
           var validationResults = message.Validate(null).ToList();

            foreach (var validationResult in validationResults)
            {
                _logger.LogError("GetErrors: Validation Error " + validationResult.ErrorMessage);
            }

            return validationResults;
             
        }
    }
}
