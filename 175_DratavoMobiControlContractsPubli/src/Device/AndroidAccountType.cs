namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The Android account type.
    /// </summary>
    public enum AndroidAccountType
    {
        /// <summary>
        /// Skip Google Account Addition.
        /// </summary>
        SkipGoogleAccountAddition = -1,

        ///<summary> Google Account.</summary>
        GoogleAccount = 0,

        /// <summary> Managed Google Play Account.</summary>
        ManagedGooglePlayAccount
    }
}
