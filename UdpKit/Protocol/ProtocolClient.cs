/*
 * Dispatches incoming protocol messages to handlers registered for each concrete message type, and
 * queues outgoing messages with their response context. Plain messages go to the handler table. A
 * query that has succeeded or failed goes to its failure or success callback table instead. Each
 * table is locked for every read and write, but handlers run outside the lock. Any exception a
 * handler throws is logged, not rethrown.
 */
using System;
using System.Collections.Generic;

namespace UdpKit.Protocol
{
    class ProtocolClient : Context, IProtocolMessager
    {
        public readonly SendQueue OutgoingMessages;

        /// <summary>
        /// Keyed by the exact runtime type, because lookup uses msg.GetType(), so a handler
        /// registered for a base type never receives subclasses.
        /// </summary>
        private readonly Dictionary<Type, Action<Message>> MessageHandlers = new Dictionary<Type, Action<Message>>();
        private readonly Dictionary<Type, Action<Query>> SuccessCallbacks = new Dictionary<Type, Action<Query>>();
        private readonly Dictionary<Type, Action<Query>> FailureCallbacks = new Dictionary<Type, Action<Query>>();

        public ProtocolClient(Guid peerId, SendQueue outgoingMessages) : base(peerId)
        {
            OutgoingMessages = outgoingMessages ?? throw new ArgumentNullException("outgoingMessages");
        }

        public void SetHandler<T>(Action<T> handler) where T : Message
        {
            RegisterHandler(typeof(T), handler, MessageHandlers);
        }

        public void RemoveHandler<T>() where T : Message
        {
            lock (MessageHandlers)
            {
                MessageHandlers.Remove(typeof(T));
            }
        }

        public void SetCallbacks<T>(Action<T> successCallback, Action<T> failureCallback) where T : Query
        {
            RegisterHandler<Query, T>(typeof(T), successCallback, SuccessCallbacks);
            // RegisterHandler skips a null callback, so passing null for one side keeps whatever
            // callback that side already had.
            RegisterHandler<Query, T>(typeof(T), failureCallback, FailureCallbacks);
        }

        public void RemoveCallbacks<T>() where T : Query
        {
            lock (SuccessCallbacks)
            {
                SuccessCallbacks.Remove(typeof(T));
            }

            lock (FailureCallbacks)
            {
                FailureCallbacks.Remove(typeof(T));
            }
        }

        public void HandleMessage(Message message)
        {
            try
            {
                // If both Succeeded and Failed are set, Failed wins. A query with neither flag
                // falls through to the plain handler table like any other message.
                if (message is Query q && (q.Succeeded || q.Failed))
                {
                    var callbacks = q.Failed ? FailureCallbacks : SuccessCallbacks;
                    InvokeHandler(q, callbacks);
                }
                else
                {
                    InvokeHandler(message, MessageHandlers);
                }
            }
            catch (Exception exn)
            {
                // Swallowing here keeps one faulty handler from stopping the caller's dispatch of
                // later messages.
                UdpLog.Warn("Uncaught exception in message handler:\n{0}", exn.ToString());
            }
        }

        public virtual void Send(Message message, IResponseContext responseContext)
        {
            UdpLog.Info("[{0}] Sending {1} to {2} on channel {3} with message Id: {4}", nameof(Send), message.GetType().Name, responseContext.EndPoint, responseContext.Protocol, message.MessageId);
            UdpLog.Info("[Message] " + message.ToLogString());

            // Sending here only logs and enqueues the message-and-context pair onto
            // OutgoingMessages.
            OutgoingMessages.Enqueue(new OutgoingProtocolMessage(message, responseContext));
        }

        void RegisterHandler<T, TMsg>(Type messageType, Action<TMsg> handler, Dictionary<Type, Action<T>> handlerMappings) where TMsg : T
        {
            if (handler == null)
            {
                return;
            }

            lock (handlerMappings)
            {
                if (handlerMappings.ContainsKey(messageType))
                {
                    UdpLog.Warn("[{0}] overwriting handler for {1} messages", nameof(RegisterHandler), messageType);
                }

                // The typed handler is wrapped in a cast to TMsg. A second registration for the
                // same type replaces the first after logging the warning.
                handlerMappings[messageType] = (T m) => handler((TMsg)m);
            }
        }

        void InvokeHandler<T>(T msg, Dictionary<Type, Action<T>> handlerMappings) where T : Message
        {
            Action<T> handler;
            var hasHandler = false;

            // Only the lookup holds the lock, so other threads registering or removing handlers
            // are not blocked while a handler runs.
            lock (handlerMappings)
            {
                hasHandler = handlerMappings.TryGetValue(msg.GetType(), out handler);
            }

            if (hasHandler && handler != null)
            {
                handler(msg);
            }
        }
    }
}
