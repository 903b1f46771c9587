/*
 * Adds Put and Remove, keyed by Guid, to the access-control resource provider for values of T.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System.Collections.Concurrent;

using Dratavo.DorriRo.Framework.AccessControl.Providers;

public interface IRequestContextResourceProvider<T>
    : IAccessControlResourceProvider<T>
    where T : class, new()
{
    void Put(Guid id, T value);
    void Remove(Guid id);
}
