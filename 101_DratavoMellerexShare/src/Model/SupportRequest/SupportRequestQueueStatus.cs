namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    /// <summary>
    /// Determines the current state of the SupportRequestQueueStatus.
    /// </summary>
    public enum SupportRequestQueueStatus
    {
        /// <summary>
        /// SupportRequestQueue is disabled
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// SupportRequestQueue is enabled
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// Determines that the support request of queue has been deleted by a client.
        /// </summary>
        Deleted = 2,
    }
}
