namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    /// <summary>
    /// The enumeration values represent the supported sorting names for GetCompletedSupportRequests
    /// The sort name enum values will help UI/Client to identify the field based on which sorting has to happen.
    /// </summary>
    public enum SupportRequestSortingNames
    {
        RequestId,
        QueueName,
        CreationTime,
        ElapsedTime,
        Status,
        DeviceName,
        RequestType,
        ResolutionTimeMs,
        EndTime,
        TechName
    }

}
