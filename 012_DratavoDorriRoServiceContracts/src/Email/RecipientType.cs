namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// The header a recipient is listed in
    /// </summary>
    public enum RecipientType
    {
        To,
        Cc,
        Bcc,
    }
}
