using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Search.RestApi.Controllers;
using Unity;

namespace Dratavo.DorriRo.Service.Search.RestApi
{
    /// <summary>
    /// Hosts the search service, whose settings are read from the "search" config section.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// The name of the service. This is used to specify the config section name with the back-end database settings.
        /// </summary>
        public const string ServiceName = "search";

        /// <inheritdoc/>
        public override string ConfigSectionName => ServiceName;

        /// <inheritdoc/>
        public override bool UseDependencyResolver => true;

        /// <summary>
        /// The base registrations must run first; the controller's dependencies are expected to
        /// come from them.
        /// </summary>
        protected override void RegisterTypes(IUnityContainer container)
        {
            //intentionally ignoring the warning. Calling the base method may break functionality.
#pragma warning disable S2325 // Methods and properties that don't access instance data should be static
            base.RegisterTypes(container);
#pragma warning restore S2325 // Methods and properties that don't access instance data should be static

            // The controller is registered explicitly so the dependency resolver can build it and
            // inject the ticket service through its constructor.
            container.RegisterType<SearchController>();
        }
    }
}
