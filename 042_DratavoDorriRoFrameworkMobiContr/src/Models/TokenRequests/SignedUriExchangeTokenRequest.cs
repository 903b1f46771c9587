/*
 * Token request that exchanges a signed URI for a token under a custom URN grant type.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;

public class SignedUriExchangeTokenRequest : MobiControlTokenRequest
{
    public string SignedUri { get; }

    public SignedUriExchangeTokenRequest(string clientId, string clientSecret, string signedUri)
        : base("urn:dratavo:params:oauth:grant-type:signed-uri-exchange", clientId, clientSecret)
    {
        SignedUri = signedUri;
    }
}
