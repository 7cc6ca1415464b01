/*
 * A disposable context that is started by calling Start.
 */
using System;

namespace UdpKit.Threads
{
	public interface IThreadContext : IDisposable {
		void Start();
	}
}
