namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents the different kinds of credential summaries.
    /// </summary>
    public enum CredentialSummaryKind
    {
        /// <summary>
        /// These start at zero with no explicit values, so reordering them changes their numeric
        /// values.
        /// </summary>
        NoneCredentialSummary,
        BasicCredentialSummary,
        ApiKeyCredentialSummary,
        OAuthCredentialSummary,
    }
}
