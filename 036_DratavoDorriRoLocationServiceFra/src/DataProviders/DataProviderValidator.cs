/*
 * FluentValidation rules for a data provider: name, description and URL length limits, a URL
 * check, and a credentials check that depends on whether the validation context is an update.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

using FluentValidation;
using FluentValidation.Validators;

internal class DataProviderValidator : DatabaseModelValidator<DataProvider>
{
    private const int MaxFieldLength = 255;

    public DataProviderValidator(IAsyncPropertyValidator<DataProvider, string> nameValidator)
    {
        // Cascade stop means the async name validator runs only after the empty and length checks
        // pass.
        RuleFor(model => model.Name).
            Cascade(CascadeMode.Stop).
            NotEmpty().
            WithMessage(EmptyFieldFailureMessage).
            MaximumLength(MaxFieldLength).
            SetAsyncValidator(nameValidator);

        RuleFor(model => model.Description).MaximumLength(MaxFieldLength);

        // Only absolute http or https URLs pass, and the length check runs only after the URL
        // check succeeds.
        RuleFor(model => model.Url).
            Cascade(CascadeMode.Stop).
            NotEmpty().
            WithMessage("Must contain a URL").
            Must(value => Uri.TryCreate(value, UriKind.Absolute, out var checkedValue) && (checkedValue.Scheme == Uri.UriSchemeHttp || checkedValue.Scheme == Uri.UriSchemeHttps))
            .WithMessage("Must be a valid URL").
            WithErrorCode("URLValidator").
            MaximumLength(MaxFieldLength);

        RuleFor(model => model.Credentials).Custom((value, context) =>
        {
            AddFailure(context, IsInvalidCredential(value, IsUpdateContext(context)), "Credentials must be valid.", "CredentialValidator");
        });
    }

    private static bool IsInvalidCredential(Dictionary<CredentialType, DataProviderCredential>? credentials, bool isUpdate)
    {
        // Credentials are invalid when null or empty, or when any entry has an undefined key, or a
        // key that differs from its credential's own type. On create, any entry other than
        // IngressBasicAuth with an empty secret is also invalid; on update, empty secrets are
        // allowed.
        return credentials == null || credentials.Count == 0 || credentials.Any(credential =>
            !Enum.IsDefined(typeof(CredentialType), credential.Key) ||
            credential.Key != credential.Value.CredentialType ||
            (!isUpdate && credential.Key != CredentialType.IngressBasicAuth && string.IsNullOrEmpty(credential.Value.Secret)));
    }
}
