/*
 * Base token request: grant type, client ID and secret are get-only and set once here, with
 * subclasses supplying a fixed grant type.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;

public class MobiControlTokenRequest
{
    public string GrantType { get; }

    public string ClientId { get; }

    public string ClientSecret { get; }

    public MobiControlTokenRequest(string grantType, string clientId, string clientSecret)
    {
        GrantType = grantType;
        ClientId = clientId;
        ClientSecret = clientSecret;
    }
}
