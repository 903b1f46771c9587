namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// The common message object validator interface.
    /// </summary>
    public interface IMessageValidator
    {
        /// <summary>
        /// Validate a message object.
        /// </summary>
        /// <param name="parentContext">The context of the parent message.</param>
        /// <returns>The validation results.</returns>
        IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null);
    }
}
