/*
 * Validates any IMessageValidator message: IsValid gives a yes or no answer, and GetErrors lists
 * the individual ValidationResult entries.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IMessageValidatorService
    {
        bool IsValid<T>(T message) where T : IMessageValidator;
        IEnumerable<ValidationResult> GetErrors<T>(T message) where T : IMessageValidator;
    }
}
