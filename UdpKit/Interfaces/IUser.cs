/*
 * Identifies a user by peer Guid and carries a full name string.
 */
using System;

namespace UdpKit.Interfaces
{
	public interface IUser
	{
		Guid PeerId { get; }
		string UserFullName { get; }
	}
}
