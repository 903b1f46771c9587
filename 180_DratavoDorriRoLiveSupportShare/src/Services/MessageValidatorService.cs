/*
 * Validates messages by calling their own Validate method and logs every resulting error; IsValid
 * is true only when GetErrors returns none, so it logs the same errors.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Share.Services;

public class MessageValidatorService : IMessageValidatorService
{
    private readonly ILogger<MessageValidatorService> _logger;

    public MessageValidatorService(ILogger<MessageValidatorService> logger)
    {
        _logger = logger;
    }

    public bool IsValid<T>(T message) where T : IMessageValidator
    {
        return !GetErrors(message).Any();
    }

    public IEnumerable<ValidationResult> GetErrors<T>(T message) where T : IMessageValidator
    {
        // Passes a null validation context and materializes the results once, so logging and the
        // returned list see the same errors.
        var validationErrors = message.Validate(null).ToList();
        foreach (var error in validationErrors)
        {
            _logger.LogError("{Method}: Validation Error {ErrorMessage}", nameof(GetErrors), error.ErrorMessage);
        }

        return validationErrors;
    }
}
