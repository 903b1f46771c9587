namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    /// <summary>
    /// Short identical semantic to SupportRequestFetchResponse
    /// </summary>
    public class SupportRequestDashChangedEvent : SupportRequestFetchResponse
    {
    }
}
