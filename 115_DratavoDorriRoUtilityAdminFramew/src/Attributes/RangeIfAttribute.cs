using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Attributes;

/// <summary>
/// The value must be an integer from minimum to maximum, but only while the property named
/// propertyName holds desiredValue.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RangeIfAttribute : ValidationAttribute
{
    private readonly string _propertyName;
    private readonly object _desiredValue;
    private readonly RangeAttribute _range;

    public RangeIfAttribute(string propertyName, object desiredValue, int minimum, int maximum)
    {
        _propertyName = propertyName;
        _desiredValue = desiredValue;
        _range = new RangeAttribute(minimum, maximum);
    }

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (!RequiredIfAttribute.ConditionHolds(validationContext, _propertyName, _desiredValue))
        {
            return ValidationResult.Success;
        }

        bool valid;
        try
        {
            valid = _range.IsValid(value);
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            valid = false;
        }

        return valid
            ? ValidationResult.Success
            : new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
    }
}
