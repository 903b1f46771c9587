namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// The service for validating message objects.
    /// </summary>
    public interface IMessageValidatorService
    {
        /// <summary>
        /// Check if a message is valid.
        /// </summary>
        /// <typeparam name="T">The type of message.</typeparam>
        /// <param name="message">The message object.</param>
        /// <returns>True if it is valid. False otherwise.</returns>
        bool IsValid<T>(T message) where T : IMessageValidator;

        /// <summary>
        /// Get all validation errors.
        /// </summary>
        /// <typeparam name="T">The type of message.</typeparam>
        /// <param name="message">The message object.</param>
        /// <returns>The validation errors.</returns>
        IEnumerable<ValidationResult> GetErrors<T>(T message) where T : IMessageValidator;
    }
}
