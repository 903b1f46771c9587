namespace Ida.Server.Common;

/// <summary>
/// Return values of the landanix_CheckInService procedure that the status service acts on; 0 is
/// read when the procedure returns none, 1 is a running instance (as landanix_StartService returns).
/// </summary>
internal enum LandanixServiceReturnCode
{
    LandanixInstanceChanged = 2
}
