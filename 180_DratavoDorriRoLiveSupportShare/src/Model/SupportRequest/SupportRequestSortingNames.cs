/*
 * Sort keys for support request lists. Values count by position from RequestId 0 to Type 16, so
 * reordering the members changes any stored numbers.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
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
        TechName,
        DevName,
        PubId,
        ResTimeMs,
        SrId,
        SrStatus,
        SrType,
        Type
    }
}
