using FluentValidation;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data
{
    /// <summary>
    ///     Provides extension methods for <see cref="IValidator{T}" /> to support
    ///     additional validation strategies and scenarios.
    /// </summary>
    public static class ValidatorExtensions
    {
        /// <summary>
        ///     Validates the given entity asynchronously with update-specific rules applied.
        /// </summary>
        /// <typeparam name="T">The type of the entity being validated. Must inherit from <see cref="BaseModel" />.</typeparam>
        /// <param name="validator">The <see cref="IValidator{T}" /> instance performing the validation.</param>
        /// <param name="entity">The entity instance to validate.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
        /// <returns>A task representing the asynchronous validation operation.</returns>
        public static async Task ValidateForUpdateAsync<T>(this IValidator<T> validator, T entity, CancellationToken cancellationToken = default)
            where T : BaseModel
        {
            ArgumentNullException.ThrowIfNull(validator, nameof(validator));
            ArgumentNullException.ThrowIfNull(entity, nameof(entity));

            // ThrowOnFailures makes validation raise a ValidationException instead of returning a
            // result, which is why nothing is returned.
            ValidationContext<T> validationContext = ValidationContext<T>.CreateWithOptions(entity, option => option.ThrowOnFailures());
            // Setting this key switches the shared rules into update mode; other validators for T
            // see it only through IsUpdateContext.
            validationContext.RootContextData[DatabaseModelValidator<T>.UpdateModeKey] = true;

            await validator.ValidateAsync(validationContext, cancellationToken);
        }
    }
}
