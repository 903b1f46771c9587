using FluentValidation;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

/// <summary>
/// This record represents a camera with a unique name.
/// It is used to validate the uniqueness of camera names within a specific context.
/// </summary>
public record CameraNameUniqueModel
{
    /// <summary>
    /// The camera identifier.
    /// It is an immutable property, which means it can only be set during the initial creation of the object.
    /// This ensures that the ID remains consistent throughout the lifetime of the object.
    /// </summary>
    public int XcsId { get; init; }

    /// <summary>
    /// The unique name of the camera.
    /// This property is used to validate the uniqueness of camera names within a specific context.
    /// It is an immutable property, which means it can only be set during the initial creation of the object.
    /// This ensures that the name remains consistent throughout the lifetime of the object.
    /// </summary>
    public string Name { get; init; } = string.Empty;
}

/// <summary>
/// Represents a validator for the <see cref="CameraNameUniqueModel" /> class.
/// This class is used to define the validation rules for a <see cref="CameraNameUniqueModel" /> instance.
/// </summary>
internal sealed class CameraNameUniqueModelValidator : AbstractValidator<CameraNameUniqueModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraNameUniqueModelValidator" /> class.
    /// Defines the validation rules for the <see cref="CameraNameUniqueModel" /> instance.
    /// </summary>
    public CameraNameUniqueModelValidator()
    {
        // FluentValidation's NotEmpty treats an int's default value as empty. The custom message
        // below attaches only to the GreaterThanOrEqualTo check, so a NotEmpty failure reports the
        // library's default message.
        RuleFor(camera => camera.XcsId)
            .NotEmpty()
            .GreaterThanOrEqualTo(0)
            .WithMessage("{PropertyName} cannot be less than zero.");

        // An empty or whitespace-only name fails here, so the uniqueness check is only meaningful
        // for names that pass this rule.
        RuleFor(camera => camera.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} cannot be empty.");
    }
}
