/*
 * Validates a camera before saving. It checks the camera's required fields, length limits and
 * consent, and checks Name through an injected async validator. A nested rule set then validates
 * each connection's type, username and secret.
 */
using FluentValidation;
using FluentValidation.Validators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

internal sealed class CameraValidator : DatabaseModelValidator<Camera>
{
    public const int MaxFieldLength = 250;

    public CameraValidator(IAsyncPropertyValidator<Camera, string> uniqueXcsToNameValidator)
    {
        // NotEmpty rejects the default value, so an XcsId of 0 fails even though
        // GreaterThanOrEqualTo(0) accepts it. WithMessage overrides only the last rule's message.
        RuleFor(camera => camera.XcsId)
            .NotEmpty()
            .GreaterThanOrEqualTo(0)
            .WithMessage("{PropertyName} cannot be negative");

        RuleFor(camera => camera.Name)
            .NotEmpty()
            .WithMessage("{PropertyName} cannot be empty.")
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.HostName)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.Manufacturer)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.Model)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.IpAddress)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.MacAddress)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.Serial)
            .MaximumLength(MaxFieldLength);

        RuleFor(camera => camera.Fqdn)
            .MaximumLength(MaxFieldLength);

        // A camera whose HasConsent is false never passes.
        RuleFor(camera => camera.HasConsent).Equal(true)
            .WithMessage("Consent should be given for saving camera");

        // This async rule means callers must use ValidateAsync, because FluentValidation throws
        // when Validate meets async validators.
        RuleFor(x => x.Name).SetAsyncValidator(uniqueXcsToNameValidator);

        RuleForEach(camera => camera.ConnectionInfo)
            .ChildRules(cameraConnection =>
            {
                // Rejects enum values cast from integers that match no declared member.
                cameraConnection
                    .RuleFor(connection => connection.ConnectionType)
                    .Must(Enum.IsDefined)
                    .WithMessage("Camera Connection should be of Valid Type");

                cameraConnection
                    .RuleFor(connection => connection.Username)
                    .MaximumLength(MaxFieldLength);

                // The When condition covers both checks, so a null Credential skips them instead
                // of dereferencing null.
                cameraConnection
                    .RuleFor(connection => connection.Credential.Secret)
                    .NotNull()
                    .NotEmpty()
                    .When(connection => connection.Credential != null)
                    .WithMessage("Password is required when Credential is given");
            });
    }
}
