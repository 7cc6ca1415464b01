/*
 * Abstract platform layer that each runtime implements. It supplies native UDP, broadcast and TCP
 * sockets, threads, a precision clock, the broadcast address, network interfaces and an encryptor
 * factory. By default, enabling and disabling broadcast do nothing.
 */
using System;
using System.Collections.Generic;
using UdpKit.Interfaces.Socket;
using UdpKit.Encryption;
using UdpKit.Threads;

namespace UdpKit {
  public abstract class UdpPlatform : IUdpPlatform {
    public abstract IUdpNativeSocket CreateNativeUdpSocket();
    public abstract IUdpNativeSocket CreateNativeBroadcastSocket(UdpEndPoint localEndpoint);
    public abstract ITcpNativeSocket CreateNativeTcpSocket(UdpEndPoint remoteEndpoint);
    public abstract uint GetPrecisionTime();
    public abstract UdpIPv4Address GetBroadcastAddress();
    public abstract ISymmetricEncryptorFactory EncryptorFactory { get; }
    public abstract List<UdpPlatformInterface> GetNetworkInterfaces();
    public abstract IUdpThread CreateThread(string name, Action action);
    public virtual void EnableBroadcast() { }
    public virtual void DisableBroadcast() { }
  }

  public abstract class UdpPlatformInterface {
    /// <summary>
    /// Each platform interface reports its unicast addresses.
    /// </summary>
    public abstract UdpIPAddress[] UnicastAddresses { get; }
  }
}
