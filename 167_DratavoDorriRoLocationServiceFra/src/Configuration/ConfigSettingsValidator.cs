namespace Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

/// <summary>
/// Provides methods to validate numeric configuration settings against optional minimum and maximum bounds.
/// </summary>
/// <remarks>Use these methods to ensure that configuration values fall within expected ranges before applying
/// them. If a value is outside the allowed range, an exception is thrown with details about the valid range. Validation
/// methods are designed to be used when initializing or updating application settings.</remarks>
public static class ConfigSettingsValidator
{
    /// <summary>
    /// Validates that the specified integer value falls within the allowed range, throwing an exception with the
    /// specified setting name if the value is outside the specified bounds.
    /// </summary>
    /// <remarks>Use this method to ensure that configuration or input values are within expected limits before
    /// proceeding with further processing. If the value is below the minimum or above the maximum, this method throws
    /// an ArgumentOutOfRangeException.</remarks>
    /// <param name="value">The value to validate.</param>
    /// <param name="minValue">The minimum allowed value, or null to indicate no lower bound.</param>
    /// <param name="maxValue">The maximum allowed value, or null to indicate no upper bound.</param>
    /// <param name="settingName">The name of the setting being validated. This value is included in the exception message if validation fails.</param>
    public static void Validate(int value, int? minValue = null, int? maxValue = null, string settingName = "")
        => Validate((double)value, minValue, maxValue, settingName);

    /// <summary>
    /// Validates that the specified value is not less than the minimum and not greater than the maximum, if those
    /// constraints are provided.
    /// </summary>
    /// <remarks>Use this method to ensure that configuration or input values fall within the desired range
    /// before proceeding with further processing. If a value is outside the valid range, the method throws an
    /// exception.</remarks>
    /// <param name="value">The value to validate. This is typically a configuration setting or user input.</param>
    /// <param name="minValue">The minimum allowed value, or null to indicate no lower bound.</param>
    /// <param name="maxValue">The maximum allowed value, or null to indicate no upper bound.</param>
    /// <param name="settingName">The name of the setting being validated. This value is included in the exception message if validation
    /// fails.</param>
    public static void Validate(float value, float? minValue = null, float? maxValue = null, string settingName = "")
        => Validate((double)value, minValue, maxValue, settingName);

    /// <summary>
    /// Validates that a setting value falls within the specified numeric range.
    /// </summary>
    /// <remarks>Use this method to ensure that configuration or input values are within expected limits
    /// before proceeding with further processing. If the value is below the minimum or above the maximum, an
    /// ArgumentOutOfRangeException is thrown.</remarks>
    /// <param name="value">The value to validate against the specified range.</param>
    /// <param name="minValue">The minimum allowed value. If specified, the validation fails if value is less than this minimum.</param>
    /// <param name="maxValue">The maximum allowed value. If specified, the validation fails if value is greater than this maximum.</param>
    /// <param name="settingName">The name of the setting being validated. This value is used in error messages.</param>
    public static void Validate(double value, double? minValue = null, double? maxValue = null, string settingName = "")
    {
        // A null bound is skipped. Comparison with NaN is always false, so a NaN value passes both
        // checks.
        if (minValue is not null && value < minValue)
        {
            // The message is passed as the paramName argument of this constructor, not as the
            // exception message.
            throw new ArgumentOutOfRangeException($"The value cannot be less than {minValue} for {settingName}");
        }

        if (maxValue is not null && value > maxValue)
        {
            throw new ArgumentOutOfRangeException($"The value cannot be greater than {maxValue} for {settingName}");
        }
    }

    /// <summary>
    /// Validates that all values in the specified collection are within the given minimum and maximum bounds.
    /// </summary>
    /// <remarks>Use this method to ensure that configuration or input values fall within expected limits
    /// before proceeding with further processing. If any value is outside the specified range, an exception is thrown
    /// with details about the invalid value and the setting name.</remarks>
    /// <param name="value">The collection of integer values to validate. Each value must be within the specified bounds if provided.</param>
    /// <param name="minValue">The minimum allowed value for each item in the collection. If null, no lower bound is enforced.</param>
    /// <param name="maxValue">The maximum allowed value for each item in the collection. If null, no upper bound is enforced.</param>
    /// <param name="settingName">The name of the setting being validated. This value is included in error messages if validation fails.</param>
    public static void Validate(IEnumerable<int>? value, int? minValue = null, int? maxValue = null, string settingName = "")
    {
        // A null collection is treated as empty and passes validation. The first value out of
        // range stops the loop with its exception.
        value ??= [];
        foreach (var item in value)
        {
            Validate(item, minValue, maxValue, settingName);
        }
    }
}
