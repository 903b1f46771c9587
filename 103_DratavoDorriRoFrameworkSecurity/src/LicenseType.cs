namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    /// Kind of license. The value is part of the signed license text.
    /// </summary>
    public enum LicenseType
    {
        None = 0,

        /// <summary>
        /// One license that covers every management-server connection.
        /// </summary>
        FederalKey = 1
    }
}
