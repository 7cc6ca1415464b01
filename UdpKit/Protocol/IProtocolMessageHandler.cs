/*
 * Registers a handler per message type and a pair of success and failure callbacks per query type,
 * and dispatches incoming messages through HandleMessage.
 */
using System;
using UdpKit;

namespace UdpKit.Protocol {
    public interface IProtocolMessageHandler {
        void SetHandler<T>(Action<T> handler) where T : Message;
        void RemoveHandler<T>() where T : Message;
        void SetCallbacks<T>(Action<T> successCallback, Action<T> failureCallback) where T : Query;
        void RemoveCallbacks<T>() where T : Query;
        void HandleMessage(Message message);
    }
}
