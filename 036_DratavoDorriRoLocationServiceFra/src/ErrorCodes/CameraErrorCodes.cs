namespace Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;


    /// <summary>
    /// Contains error codes for cameras.
    /// </summary>
    public static class CameraErrorCodes
    {
        /// <summary>
        /// Error code for an invalid camera connection type.
        /// </summary>
        public const string WrongConnectionType = "ls_Camera_InvalidConnectionType";
    }
