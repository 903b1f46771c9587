namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// Determines the authentication mode the email service should use when connecting to the mail host
    /// </summary>
    public enum AuthenticationMode
    {
        Anonymous,
        Basic,
        NTLM,
        Digest,
        Kerberos,
        Negotiate
    }
}
