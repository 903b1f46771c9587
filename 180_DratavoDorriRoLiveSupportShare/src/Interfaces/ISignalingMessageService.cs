/*
 * Sends a named event with an optional RequestBody, either to peers chosen by user id or with no
 * user filter. The null body default is allowed because RequestBody is a class.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface ISignalingMessageService
    {
        Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, T body = null) where T : RequestBody;
        Task SendEventToPeersAsync<T>(string messageType, T body = null) where T : RequestBody;
    }
}
