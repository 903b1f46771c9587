using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Attributes;

/// <summary>
/// The value is required only while the property named PropertyName holds DesiredPropertyValue.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RequiredIfAttribute : ValidationAttribute
{
    public string PropertyName { get; set; }

    /// <summary>True unless set: "required while PropertyName is true".</summary>
    public object DesiredPropertyValue { get; set; } = true;

    public bool AllowEmptyStrings { get; set; }

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (!ConditionHolds(validationContext, PropertyName, DesiredPropertyValue))
        {
            return ValidationResult.Success;
        }

        var required = new RequiredAttribute { AllowEmptyStrings = AllowEmptyStrings };
        return required.IsValid(value)
            ? ValidationResult.Success
            : new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
    }

    internal static bool ConditionHolds(ValidationContext validationContext, string propertyName, object desiredValue)
    {
        var property = validationContext.ObjectType.GetProperty(propertyName)
            ?? throw new InvalidOperationException("Unknown property: " + propertyName);
        return Equals(property.GetValue(validationContext.ObjectInstance), desiredValue);
    }
}
