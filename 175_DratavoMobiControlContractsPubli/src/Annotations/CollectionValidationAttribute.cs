/*
 * Validation attribute that applies a wrapped ValidationAttribute to every element of a collection
 * property. The constructors create the inner validator by reflection from a type, optionally with
 * constructor arguments. IsValid runs that validator on each element with the same validation
 * context. Failures are joined into one message giving each failing element's error and zero-based
 * index, and a null value passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dratavo.MobiControl.Contracts.PublicApi.Annotations
{
    public class CollectionValidationAttribute : ValidationAttribute
    {
        public CollectionValidationAttribute(Type validatorType)
        {
            // validatorType must derive from ValidationAttribute and have a matching public
            // constructor, otherwise the creation or the cast throws.
            InnerValidator = (ValidationAttribute)Activator.CreateInstance(validatorType);
            InnerValidator.ErrorMessageResourceName = ErrorMessageResourceName;
            InnerValidator.ErrorMessageResourceType = ErrorMessageResourceType;
        }

        public CollectionValidationAttribute(Type validatorType, object[] args)
        {
            InnerValidator = (ValidationAttribute)Activator.CreateInstance(validatorType, args);
            InnerValidator.ErrorMessageResourceName = ErrorMessageResourceName;
            InnerValidator.ErrorMessageResourceType = ErrorMessageResourceType;
        }

        public ValidationAttribute InnerValidator { get; set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null && !(value is IEnumerable))
            {
                return new ValidationResult("CollectionValidationAttribute can only be applied to IEnumerable");
            }

            if (value == null)
            {
                return ValidationResult.Success;
            }

            // Example: for elements [a, b, c] where only b fails with message M, the result is
            // "Error: M, Index: 1".
            var results = ((IEnumerable)value).Cast<object>().Select((v, idx) => new Tuple<object, ValidationResult, int>(v, InnerValidator.GetValidationResult(v, validationContext), idx)).Where(vr => vr.Item2 != ValidationResult.Success).Select(vr => $"Error: {vr.Item2.ErrorMessage}, Index: {vr.Item3}").ToArray();

            if (!results.Any())
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(string.Join(", ", results));
        }
    }
}
