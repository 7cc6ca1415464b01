using System;

namespace UdpKit.Protocol;

/// <summary>
/// A host's answer to a BroadcastSearch: its session and the port it takes calls on.
/// </summary>
public class BroadcastSession : Message
{
    public UdpSession Host;
    public int Port;

    internal static BroadcastSession Create(Guid peerId, byte typeId) => new BroadcastSession(peerId, typeId);

    protected BroadcastSession(Guid peerId, byte typeId) : base(peerId, typeId)
    {
    }

    public override string ToLogString() => base.ToLogString() + $"Host={Host} Port={Port}";

    protected override void OnSerialize()
    {
        Serialize(ref Host);
        Serialize(ref Port);
    }
}
