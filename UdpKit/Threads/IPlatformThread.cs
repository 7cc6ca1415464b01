/*
 * Lets a platform create a named thread wrapper that runs an action.
 */
using System;

namespace UdpKit.Threads
{
	public interface IPlatformThread
	{
		IUdpThread CreateThread(string name, Action action);
	}
}
