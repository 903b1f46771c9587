namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    ///<summary>
    /// Device's cell technology type.
    ///</summary>
    public enum CellTechnologyType
    {
        /// <summary>
        /// No Cell technology.
        /// </summary>
        None,

        /// <summary>
        /// GSM based - such as 3G.
        /// </summary>
        GSM,

        /// <summary>
        /// CDMA based - such as 1xEVDo.
        /// </summary>
        CDMA,

        /// <summary>
        /// Technology both GSM and CDMA are used.
        /// </summary>
        GSMAndCDMA
    }
}
