/*
 * Declares an in-process publish and subscribe channel for connection messages. Emit publishes a
 * message and returns a bool, and On subscribes either by body type T or by payload name, which
 * yields ContentLessMessage bodies.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using System;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IInternalMessagesService
{
    IObservable<ConnectionMessage<T>> On<T>()  where T : RequestBody;
    IObservable<ConnectionMessage<ContentLessMessage>> On(string payloadName);
    /// <summary>
    /// Takes the body type as a Type argument, for callers that know it only at run time.
    /// </summary>
    bool Emit(ConnectionMessage request, Type type);
    bool Emit<T>(ConnectionMessage<T> message) where T : RequestBody;
}
