/*
 * Validates the audit fields of any BaseModel, with rules that change depending on whether the
 * root context data marks the call as an update, as ValidateForUpdateAsync does. In update mode Id
 * must be non-empty. Otherwise CreatedBy must have a value. ModifiedBy is required in both modes.
 */
using FluentValidation;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data
{
    /// <summary>
    ///     Provides common validation rules for <see cref="BaseModel" /> entities,
    ///     including ID and audit field checks.
    /// </summary>
    /// <typeparam name="T">Type of the model being validated.</typeparam>
    internal class DatabaseModelValidator<T> : AbstractValidator<T>
        where T : BaseModel
    {
        /// <summary>
        /// When this key is absent, or is present with false, the rules treat the validation as a
        /// create.
        /// </summary>
        internal const string UpdateModeKey = "IncludeId";
        internal const string EmptyFieldFailureMessage = "{PropertyName} must be specified";
        internal const string EmptyFieldErrorCode = "NotEmptyValidator";

        /// <summary>
        ///     Sets up validation rules specific to model modifications.
        /// </summary>
        public DatabaseModelValidator()
        {
            RulesForModification();
        }

        protected static void AddFailure(ValidationContext<T> context, bool isFailure, string failureText)
        {
            if (isFailure)
            {
                context.AddFailure(failureText);
            }
        }

        protected static void AddFailure(ValidationContext<T> context, bool isFailure, string failureText, string errorCode)
        {
            if (isFailure)
            {
                // The message template is formatted with the property's display name, so
                // "{PropertyName} must be specified" on Id becomes "Id must be specified".
                context.AddFailure(new FluentValidation.Results.ValidationFailure { ErrorCode = errorCode, ErrorMessage = context.MessageFormatter.AppendPropertyName(context.DisplayName).BuildMessage(failureText), PropertyName = context.PropertyPath });
            }
        }

        /// <summary>
        /// The value stored under the key must be a bool, because the cast does not tolerate
        /// another type or null.
        /// </summary>
        protected static bool IsUpdateContext(ValidationContext<T> context) =>
            context.RootContextData.TryGetValue(UpdateModeKey, out object? dataValue) && (bool)dataValue;

        private void RulesForModification()
        {
            RuleFor(model => model.Id)
                .Custom((value, context) =>
                {
                    AddFailure(context, IsUpdateContext(context) && value == Guid.Empty, EmptyFieldFailureMessage, EmptyFieldErrorCode);
                });

            RuleFor(model => model.CreatedBy)
                .Custom((value, context) =>
                {
                    // Only creates require a creator; an update with a null CreatedBy passes this
                    // rule.
                    AddFailure(context, !IsUpdateContext(context) && !value.HasValue, EmptyFieldFailureMessage, EmptyFieldErrorCode);
                });

            RuleFor(model => model.ModifiedBy)
                .NotNull().WithMessage(EmptyFieldFailureMessage)
                .Custom((value, context) =>
                {
                    // ModifiedDate is ValidFrom. For example, if CreatedBy is A and ModifiedBy is
                    // B, and CreatedDate equals ValidFrom, this fails. If the two dates differ,
                    // any ModifiedBy passes this check.
                    AddFailure(
                        context,
                        (value != context.InstanceToValidate.CreatedBy) && context.InstanceToValidate.CreatedDate == context.InstanceToValidate.ModifiedDate,
                        "{PropertyName} and CreatedBy must be the same when the time is the same.",
                        "CreatorValidator"
                    );
                });
        }
    }
}
