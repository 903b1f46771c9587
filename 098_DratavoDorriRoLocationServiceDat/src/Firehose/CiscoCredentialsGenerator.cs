/*
 * Turns a Cisco Firehose activation token stored on a data provider into an API-key credential, or
 * returns a new client-secret credential when no token is stored. GenerateIngressCredentials reads
 * the token's claims into an ActivationRequest. ValidateActivationKey then fetches the partner
 * public key for that request's version and checks the token's signature. Only after that does
 * Activate post the request, using the token as a bearer credential. Both HTTP calls go through
 * ReadResponse, which unwraps the shared ActivationResponse envelope, and errors inside the
 * activation path reach the caller as a FluentValidation ValidationException on "Credentials".
 */
using System.IdentityModel.Tokens.Jwt;
using FluentValidation;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using System.Net.Http.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

/// <summary>
/// Generates credentials for Cisco Firehose.
/// </summary>
internal class CiscoCredentialsGenerator : BasicCredentialGenerator
{
    /// <summary>
    /// The same type is both the key looked up in dataProvider.Credentials and the type of the
    /// credential that is returned, so the resulting API key takes the slot that held the
    /// activation token.
    /// </summary>
    internal const CredentialType FirehoseCredentialType = CredentialType.ApiKey;
    internal const string ActivationPath = "/client/v1/partner/activateSingleTenantCloudApp";
    internal const string PublicKeyPath = "/client/v1/partner/partnerPublicKey/";
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IReadOnlyHostProvider _hostProvider;
    private readonly ILogger<CiscoCredentialsGenerator> _logger;

    /// <summary>
    /// Creates a new instance of the <see cref="CiscoCredentialsGenerator"/> class.
    /// </summary>
    /// <param name="httpClientFactory">Http client factory.</param>
    /// <param name="hostProvider">Host provider.</param>
    /// <param name="logger">Logger</param>
    public CiscoCredentialsGenerator(
        IHttpClientFactory httpClientFactory,
        IReadOnlyHostProvider hostProvider,
        ILogger<CiscoCredentialsGenerator> logger)
        : base(DataProviderType.Cisco)
    {
        _httpClientFactory = httpClientFactory;
        _hostProvider = hostProvider;
        _logger = logger;
    }

    /// <inheritdoc />
    public override async Task<List<DataProviderCredential>> GenerateIngressCredentials(
        DataProvider dataProvider,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        // Takes the fallback when the provider has no ApiKey entry or that entry's secret is null
        // or empty; otherwise the stored secret is treated as the activation JWT.
        if (dataProvider?.Credentials.TryGetValue(FirehoseCredentialType, out DataProviderCredential? credential) != true || string.IsNullOrEmpty(credential?.Secret))
        {
            return [CreateNewCredentials(CredentialType.ClientSecret, dataProvider!)];
        }

        try
        {
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            // Reading only parses the token and its claims without verifying it; the signature is
            // checked next, against Cisco's published key.
            JwtSecurityToken? activationToken = tokenHandler.ReadJwtToken(credential.Secret);
            ActivationRequest activationRequest = ActivationRequest.Create(_hostProvider.CurrentHost.Url, activationToken.Claims, _logger);
            // Validation runs before Activate, so a token with a bad signature or an expired token
            // is never posted to the activation endpoint.
            await ValidateActivationKey(credential.Secret, activationRequest, cancellationToken);
            return [await Activate(credential.Secret, activationRequest, cancellationToken)];
        }
        catch (SecurityTokenMalformedException ex)
        {
            _logger.LogError(ex, "Activation Token Signature is invalid. Message: {Message}", ex.Message);
            throw CreateValidationException("CiscoFirehoseValidationFailure", "Cisco Firehose Activation token signature is invalid");
        }
        catch (Exception e) when (e is not ValidationException)
        {
            // ValidationExceptions raised by the helpers skip this handler and keep their specific
            // codes; any other failure, such as HTTP or JSON errors, is collapsed into the generic
            // activation failure.
            _logger.LogError(e, "Unexpected error while activating Cisco Firehose. Message: {Message}", e.Message);
            throw CreateValidationException("CiscoFirehoseActivationFailure", "Error while activating Cisco Firehose application");
        }
    }

    private async Task ValidateActivationKey(
        string activationKey,
        ActivationRequest activationRequest,
        CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient();
        Uri uri = new Uri(new Uri(activationRequest.BaseUrl), PublicKeyPath + activationRequest.Version);
        HttpResponseMessage response = await httpClient.GetAsync(uri, cancellationToken);
        PublicKeyResponseData? publicKeyData = await ReadResponse<PublicKeyResponseData>(response, "CiscoFirehoseValidationFailure", cancellationToken);
        // The public key comes back as a bare key body, so it is wrapped in PEM header and footer
        // lines for ImportFromPem to accept it.
        string publicKeyPem = $"-----BEGIN PUBLIC KEY-----{Environment.NewLine}{publicKeyData.PublicKey}{Environment.NewLine}-----END PUBLIC KEY-----";
        using System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create();
        rsa.ImportFromPem(publicKeyPem);
        JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
        // Audience and issuer are not checked, so only the signature and the token's lifetime
        // decide validity; signature providers are not cached, so none keeps a reference to the
        // RSA key that is disposed when this method returns.
        TokenValidationResult result = await tokenHandler.ValidateTokenAsync(
            activationKey,
            new TokenValidationParameters
            {
                ValidateAudience = false,
                ValidateIssuer = false,
                IssuerSigningKey = new RsaSecurityKey(rsa),
                CryptoProviderFactory = new CryptoProviderFactory
                {
                    CacheSignatureProviders = false
                }
            });

        if (!result.IsValid)
        {
            _logger.LogWarning(result.Exception, "Cisco Firehose Activation token signature is invalid. Reason: {Reason}", result.Exception?.Message);
            // An expired token gets its own code and message; every other validation failure is
            // reported as an invalid signature.
            var isExpired = result.Exception is SecurityTokenExpiredException;
            throw CreateValidationException(isExpired ? CiscoFirehoseErrors.TokenExpiryErrorCode : CiscoFirehoseErrors.TokenValidationFailureErrorCode,
                isExpired ? CiscoFirehoseErrors.TokenExpiryMessage : CiscoFirehoseErrors.TokenValidationFailureMessage);
        }
    }

    private async Task<DataProviderCredential> Activate(
        string activationKey,
        ActivationRequest activationRequest,
        CancellationToken cancellationToken)
    {
        using HttpClient httpClient = _httpClientFactory.CreateClient();
        httpClient.BaseAddress = new Uri(activationRequest.BaseUrl);
        // The token just validated is also the bearer credential for the activation call.
        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", activationKey);
        httpClient.DefaultRequestHeaders.Accept.Add(
            System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
        HttpResponseMessage activationResult = await httpClient.PostAsync(
            new Uri(new Uri(activationRequest.BaseUrl), ActivationPath),
            JsonContent.Create(activationRequest, System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json")),
            cancellationToken);

        // This default code applies only when Cisco's message matches none of the known error
        // mappings.
        ActivationResponseData? response = await ReadResponse<ActivationResponseData>(activationResult, "CiscoFirehoseActivationTokenUnrecognised", cancellationToken);
        // The credential records the Cisco base URL together with the returned API key and is
        // stamped with the current UTC time.
        DataProviderCredential credential = new DataProviderCredential(
            FirehoseCredentialType,
            activationRequest.BaseUrl,
            response.ApiKey)
        {
            CreatedDate = DateTime.UtcNow
        };
        return credential;
    }

    private async Task<TData> ReadResponse<TData>(HttpResponseMessage response, string errorCode, CancellationToken cancellationToken)
    {
        await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        ActivationResponse<TData>? result = await
            System.Text.Json.JsonSerializer.DeserializeAsync<ActivationResponse<TData>>(stream,
                System.Text.Json.JsonSerializerOptions.Web, cancellationToken);
        // Data is cleared before logging, so the returned API key or public key never reaches the
        // log.
        _logger.LogDebug("Response from Cisco Firehose API: {@Response}", result is null ? null : result with { Data = default });
        // Success requires both Status true and a non-null Data; a JSON null body or a false
        // status fails regardless of the HTTP status code.
        if (result is not { Status: true, Data: not null })
        {
            var ciscoMessage = result?.Message ?? string.Empty;
            // Takes the first mapping whose substring appears in Cisco's message, ignoring case;
            // with no match FirstOrDefault yields a tuple of nulls, which the next check detects.
            // For example, "Activation Token Expired at 10:00" maps to the token-expired code,
            // while an empty message matches nothing.
            var (ciscoMessageContains, validationErrorCode, validationMessage) = CiscoFirehoseErrors.CiscoResponseToErrorMappings
                .FirstOrDefault(m => ciscoMessage.Contains(m.Item1, StringComparison.OrdinalIgnoreCase));
            var (mappedErrorCode, mappedErrorMessage) = ciscoMessageContains is not null || validationErrorCode is not null || validationMessage is not null
                ? (validationErrorCode, validationMessage)
                : (errorCode, $"Cisco Firehose activation failed. HttpStatus: '{response.StatusCode}', Message: '{ciscoMessage}'.");
            _logger.LogWarning("Cisco Firehose activation failed. ErrorCode: {ErrorCode}, HttpStatus: {HttpStatus}, CiscoStatus: {CiscoStatus}, CiscoMessage: {CiscoMessage}",
                mappedErrorCode, response.StatusCode, result?.Status, ciscoMessage);
            throw CreateValidationException(mappedErrorCode, mappedErrorMessage);
        }
        return result.Data;
    }

    /// <summary>
    /// Wraps a single failure on the "Credentials" property, with the given code as its ErrorCode.
    /// </summary>
    private static ValidationException CreateValidationException(string errorCode, string message)
    {
        return new ValidationException(
            new[] {
            new FluentValidation.Results.ValidationFailure("Credentials", message) {
                ErrorCode = errorCode
            }
        });
    }
}
