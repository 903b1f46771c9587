namespace Dratavo.MobiControl.Contracts.PublicApi.CollectedData
{
    /// <summary>
    /// Each collecteddata item has a specified kind. Each kind has one or more device and carrier
    /// collecteddata items associated.
    /// </summary>
    public enum CollectedDataKind
    {
        /// <summary>
        /// Kind that consists of items of type cg_type_int
        /// </summary>
        Integer = 0,

        /// <summary>
        /// Kind that consists of items of type cg_type_location
        /// </summary>
        Location = 1,

        /// <summary>
        /// Kind that consists of items of type cg_type_network_traffic
        /// </summary>
        NetworkTraffic = 2,

        /// <summary>
        /// Kind that consists of items of type cg_type_string
        /// </summary>
        String = 3,

        /// <summary>
        /// Kind that consists of items of type cg_type_call_log
        /// </summary>
        CallLog = 4
    }
}
