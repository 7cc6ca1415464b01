/*
 * Sends a message of type T to an endpoint, optionally with an Action<T> to configure that
 * message.
 */
using System;
using UdpKit;

namespace UdpKit.Protocol {
    internal interface IProtocolServiceMessageSender {
        void Send<T>(IResponseContext endpoint) where T : Message;
        void Send<T>(IResponseContext endpoint, Action<T> setup) where T : Message;
    }
}
