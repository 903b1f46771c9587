namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using Dratavo.DorriRo.Framework.RestApi.Models;

    /// <summary>
    /// Interface describing service.
    /// </summary>
    public interface IWindowsServiceProvider
    {
        /// <summary>
        /// Gets service name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets service Display Name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets service Status.
        /// </summary>
        /// <returns><see cref="WindowsServiceStatus"/>.</returns>
        WindowsServiceStatus GetStatus();
    }
}
