/*
 * Base for threads that run one action inside a thread context. The context is started first, then
 * the action runs with any exception logged, and the context is disposed when the action ends,
 * even after an exception. Subclasses supply ID and Start, and can override CreateContext to add
 * start and dispose hooks.
 */
using System;

namespace UdpKit.Threads
{
	public abstract class UdpThread : IUdpThread
    {
        protected Action ThreadAction;

        public UdpThread(Action action)
        {
            ThreadAction = action;
        }

        public abstract int ID { get; }
        public abstract void Start();

        protected void InvokeThreadAction()
        {
            using (var context = CreateContext())
            {
                context.Start();

                try
                {
                    // ThreadAction may be null, in which case only the context hooks run.
                    ThreadAction?.Invoke();
                }
                catch (Exception e)
                {
                    UdpLog.Error("[{0}] uncaught exception in thread processor: {1}", nameof(UdpThread), e);
                }
            }
        }

        protected virtual IThreadContext CreateContext()
        {
            return new DisposableContext();
        }

        public class DisposableContext : IThreadContext
        {
            Action OnThreadStart;
            Action OnDispose;

            /// <summary>
            /// With no hooks, Start and Dispose do nothing.
            /// </summary>
            public DisposableContext() : this(null, null) { }
            public DisposableContext(Action onThreadStart, Action onDispose)
            {
                OnThreadStart = onThreadStart;
                OnDispose = onDispose;
            }

            public void Dispose()
            {
                OnDispose?.Invoke();
            }

            public void Start()
            {
                OnThreadStart?.Invoke();
            }
        }
    }
}
