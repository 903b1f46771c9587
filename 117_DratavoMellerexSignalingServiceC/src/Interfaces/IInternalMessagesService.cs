/*
 * Declares an in-process message channel. Emit publishes a ConnectionMessage, and On returns an
 * observable selected by body type or by payload name.
 */
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.Share.Model.UniversalMessages;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IInternalMessagesService
{
    IObservable<ConnectionMessage<T>> On<T>()
        where T : RequestBody;

    IObservable<ConnectionMessage<ContentLessMessage>> On(string payloadName);

    /// <summary>
    /// This overload takes the body Type at run time; the generic overload gets it from T.
    /// </summary>
    bool Emit(ConnectionMessage request, Type type);

    bool Emit<T>(ConnectionMessage<T> message) where T : RequestBody;
}
