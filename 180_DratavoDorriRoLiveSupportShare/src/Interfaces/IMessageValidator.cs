/*
 * Lets a message validate itself into ValidationResult entries. The parent context may be omitted.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IMessageValidator
    {
        IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null);
    }
}
