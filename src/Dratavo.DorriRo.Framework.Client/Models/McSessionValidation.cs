namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Whether the console session cookie of a request matches the session of its token, and if not, why.
    /// </summary>
    public class McSessionValidation
    {
        public bool IsValid { get; set; }

        public ValidationReason Reason { get; set; }
    }
}
