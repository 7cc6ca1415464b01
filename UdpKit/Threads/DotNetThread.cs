/*
 * Runs the base class's thread action on a named background .NET thread, so the thread does not
 * keep the process alive. ID reports the managed thread id.
 */
using System;
using System.Threading;

namespace UdpKit.Threads
{
	public class DotNetThread : UdpThread
    {
        private readonly Thread thread;

        public DotNetThread(string name, Action action) : base(action)
        {
            thread = new Thread(InvokeThreadAction);
            thread.Name = name;
            thread.IsBackground = true;
        }

        public override int ID
        {
            get { return thread.ManagedThreadId; }
        }

        public override void Start()
        {
            thread.Start();
        }
    }
}
