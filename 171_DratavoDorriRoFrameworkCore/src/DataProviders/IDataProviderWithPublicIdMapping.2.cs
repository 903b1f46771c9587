/*
 * Resolves public Guid ids to internal integer ids, one at a time or in a batch keyed by Guid.
 */
namespace Dratavo.DorriRo.Framework.Core.DataProviders
{
	using System;
	using System.Collections.Generic;

	public interface IDataProviderWithPublicIdMapping
	{
		int ResolveInternalId(Guid publicId);

		IDictionary<Guid, int> ResolveInternalIds(IEnumerable<Guid> publicIds);
	}
}
