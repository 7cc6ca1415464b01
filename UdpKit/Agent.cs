/*
 * Ties an F# MailboxProcessor to a CancellationTokenSource so that disposing the agent both
 * disposes the mailbox and cancels the token its body was started with. Start builds the source,
 * starts the mailbox under its token, and wraps the pair. AddErrorHandler exposes the mailbox's
 * Error event as an F# function. It first builds an event object from add and remove closures over
 * the mailbox and a factory that turns a curried callback into a handler delegate. It then returns
 * a closure that subscribes a plain exception handler to that event.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using FSharp = Microsoft.FSharp.Core;

public static partial class Agent
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public partial class AutoCancelAgent<T> : IDisposable
    {
        /// <summary>
        /// In Start this source's token is the one the mailbox body runs under, so cancelling it
        /// cancels that body.
        /// </summary>
        internal CancellationTokenSource cts;
        internal FSharpMailboxProcessor<T> mbox;

        /// <summary>
        /// Only stores the pair and starts nothing; Start is the path shown that creates and starts
        /// both together.
        /// </summary>
        internal AutoCancelAgent(CancellationTokenSource cts, FSharpMailboxProcessor<T> mbox)
        {
            this.cts = cts;
            this.mbox = mbox;
        }

        /// <summary>
        /// Starts the mailbox with its own token, so disposing the agent also cancels its body.
        /// </summary>
        public static AutoCancelAgent<T> Start(FSharpFunc<FSharpMailboxProcessor<T>, FSharpAsync<Unit>> body)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            // Passing the token as Some makes the mailbox's async body observe cancellation of
            // this source.
            return new AutoCancelAgent<T>(cts, FSharpMailboxProcessor<T>.Start(body, FSharpOption<CancellationToken>.Some(cts.Token)));
        }

        /// <summary>
        /// Disposes the mailbox first, then cancels the token so a body still running under it is
        /// cancelled too.
        /// </summary>
        void IDisposable.Dispose()
        {
            ((IDisposable)this.mbox).Dispose();
            this.cts.Cancel();
        }

        /// <summary>
        /// Each read builds a new event wrapper around mbox.Error. Applying the returned function
        /// to an Exception -&gt; unit handler subscribes it and returns unit, so no subscription
        /// handle comes back.
        /// </summary>
        public FSharpFunc<FSharpFunc<Exception, Unit>, Unit> AddErrorHandler
        {
            get
            {
                FSharpMailboxProcessor<T> eventTarget = this.mbox;
                // The add and remove closures attach and detach a delegate on mbox.Error, and the
                // factory builds that delegate from a callback.
                IEvent<FSharpHandler<Exception>, Exception> errorEvent = RuntimeHelpers.CreateEvent<FSharpHandler<Exception>, Exception>(new ErrorAddHandler<T>(eventTarget), new ErrorRemoveHandler<T>(eventTarget), new ErrorHandlerFactory());
                return new ErrorEventSubscriber(errorEvent);
            }
        }
    }

    [Serializable]
    internal sealed class ErrorAddHandler<T> : FSharpFunc<FSharpHandler<Exception>, Unit>
    {
        public FSharpMailboxProcessor<T> eventTarget;

        internal ErrorAddHandler(FSharpMailboxProcessor<T> eventTarget)
        {
            this.eventTarget = eventTarget;
        }

        /// <summary>
        /// Unit has no runtime value, so null serves as the unit result here and in the other
        /// closures.
        /// </summary>
        public override Unit Invoke(FSharpHandler<Exception> eventDelegate)
        {
            eventTarget.Error += eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class ErrorRemoveHandler<T> : FSharpFunc<FSharpHandler<Exception>, Unit>
    {
        public FSharpMailboxProcessor<T> eventTarget;

        internal ErrorRemoveHandler(FSharpMailboxProcessor<T> eventTarget)
        {
            this.eventTarget = eventTarget;
        }

        public override Unit Invoke(FSharpHandler<Exception> eventDelegate)
        {
            eventTarget.Error -= eventDelegate;
            return null;
        }
    }

    [Serializable]
    internal sealed class ErrorHandlerWrapper
    {
        /// <summary>
        /// Curried callback taking the sender first, then the exception.
        /// </summary>
        public FSharpFunc<object, FSharpFunc<Exception, Unit>> callback;

        public ErrorHandlerWrapper(FSharpFunc<object, FSharpFunc<Exception, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, Exception error)
        {
            // InvokeFast applies both curried arguments, sender then error, in one call.
            FSharpFunc<object, Exception>.InvokeFast<Unit>(callback, sender, error);
        }
    }

    [Serializable]
    internal sealed class ErrorHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<Exception, Unit>>, FSharpHandler<Exception>>
    {
        internal ErrorHandlerFactory()
        {
        }

        /// <summary>
        /// Wraps the callback so the event can hold it as an ordinary FSharpHandler delegate.
        /// </summary>
        public override FSharpHandler<Exception> Invoke(FSharpFunc<object, FSharpFunc<Exception, Unit>> callback)
        {
            return new FSharpHandler<Exception>(new ErrorHandlerWrapper(callback).Invoke);
        }
    }

    [Serializable]
    internal sealed class ErrorEventSubscriber : FSharpFunc<FSharpFunc<Exception, Unit>, Unit>
    {
        public IEvent<FSharpHandler<Exception>, Exception> errorEvent;

        internal ErrorEventSubscriber(IEvent<FSharpHandler<Exception>, Exception> errorEvent)
        {
            this.errorEvent = errorEvent;
        }

        public override Unit Invoke(FSharpFunc<Exception, Unit> handler)
        {
            // Registers the handler as an observer of the error event, so each exception raised on
            // the mailbox's Error reaches it.
            CommonExtensions.AddToObservable<Exception>(errorEvent, handler);
            return null;
        }
    }
}
