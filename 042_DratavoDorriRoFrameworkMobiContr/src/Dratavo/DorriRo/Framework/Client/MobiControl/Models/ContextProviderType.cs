namespace Dratavo.DorriRo.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Members have implicit values, so reordering them changes the numbers behind each provider.
    /// </summary>
    public enum ContextProviderType
    {
        /// <summary>
        /// Undefined comes first, so default(ContextProviderType) is Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// Directory
        /// </summary>
        ActiveDirectory,

        /// <summary>
        /// Directory
        /// </summary>
        OpenDirectory,

        /// <summary>
        /// Directory
        /// </summary>
        Domino,

        /// <summary>
        /// Directory
        /// </summary>
        AzureActiveDirectory
    }
}
