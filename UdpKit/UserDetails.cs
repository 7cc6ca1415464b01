/*
 * Immutable pair of a user's full name and peer id.
 */
using System;

namespace UdpKit
{
    public class UserDetails
    {
        public UserDetails(string fullName, Guid peerId)
        {
            FullName = fullName;
            PeerId = peerId;
        }

        public string FullName { get; }
        public Guid PeerId { get; }
    }
}
