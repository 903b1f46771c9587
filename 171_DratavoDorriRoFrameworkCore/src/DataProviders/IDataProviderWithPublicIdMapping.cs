using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Core.DataProviders
{
    /// <summary>
    /// Represents a data provider that can convert public unique IDs to integer internal IDs.
    /// </summary>
    public interface IDataProviderWithPublicIdMapping
    {
        /// <summary>
        /// Converts the specified public identifier to internal identifier.
        /// </summary>
        /// <param name="publicId">The public GUID identifier.</param>
        /// <returns>
        /// Internal ID mapped to the specified <paramref name="publicId"/>
        /// </returns>
        int ResolveInternalId(Guid publicId);

        /// <summary>
        /// Converts the specified public identifiers to internal identifiers.
        /// </summary>
        /// <param name="publicIds">The public identifiers.</param>
        /// <returns>Dictionary where key is GUID public Id and Value is int internal Id of device.</returns>
        IDictionary<Guid, int> ResolveInternalIds(IEnumerable<Guid> publicIds);
    }
}
