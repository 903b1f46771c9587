/*
 * Base for message bodies: Validate runs DataAnnotations checks on the object and yields each
 * failure found.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

public abstract class RequestBody : IMessageValidator
{
    public virtual IEnumerable<ValidationResult> Validate(ValidationContext parentContext = default)
    {
        ValidationContext context = new ValidationContext(this);
        var results = new List<ValidationResult>();
        // Passing true checks every validation attribute, not just Required. Because the method is
        // an iterator, nothing runs until the caller enumerates it, and a valid object yields
        // nothing.
        if (!Validator.TryValidateObject(context.ObjectInstance, context, results, true))
        {
            foreach (var result in results)
            {
                yield return result;
            }
        }
    }
}
