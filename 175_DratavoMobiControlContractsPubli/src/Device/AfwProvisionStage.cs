namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The android for work provision status
    /// </summary>
    public enum AfwProvisionStage
    {
        /// <summary>
        /// Not Applicable
        /// </summary>
        NotApplicable = -2,
        ///<summary>Provision failed.</summary>
        FailedProvision = -1,

        ///<summary>Provision not started.</summary>
        NotProvision = 0,

        ///<summary>Provision completed.</summary>
        CompletedProvision = 1,

        ///<summary>Provision in progress.</summary>
        InProgressProvision = 2
    }
}
