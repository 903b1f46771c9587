using System;
using System.Linq;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    /// <summary>
    /// Gets the default mc connection id.
    /// </summary>
    public class DefaultMcConnectionIdResolver
    {
        /// <summary>
        /// Gets the default mc connection id.
        /// </summary>
        public int DefaultMcConnectionId { get; }

        /// <summary>
        /// Initializes default connection id.
        /// </summary>
        /// <param name="dataProvider">The data provider.</param>
        public DefaultMcConnectionIdResolver(IMcConnectionsDataProvider dataProvider)
        {
            if (dataProvider is not null)
            {
                // Only the first connection marked default is used (none leaves the id at zero), and
                // its id is read once here, so later changes to the default are not seen by this instance.
                DefaultMcConnectionId = dataProvider.GetByIsDefault(true).FirstOrDefault()?.Id ?? 0;
            }
            else
            {
                // A null provider fails here instead of leaving the id at zero.
                throw new ArgumentNullException(nameof(dataProvider));
            }
        }
    }
}
