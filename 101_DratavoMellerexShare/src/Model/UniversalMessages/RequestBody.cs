/*
 * Base for message bodies that runs data-annotation validation over the instance's own properties
 * and streams back any failures.
 */
using System.ComponentModel.DataAnnotations;
using Dratavo.Mellerex.Share.Interfaces;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public abstract class RequestBody : IMessageValidator
    {
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(this);
            // Passing true checks every validation attribute, not only Required, but nested
            // objects are not descended into. Results are yielded lazily, so nothing runs until
            // the caller enumerates them.
            var isValid = Validator.TryValidateObject(context.ObjectInstance, context, results, true);

            if (!isValid)
            {
                foreach (var result in results)
                {
                    yield return result;
                }
            }
        }
    }
}
