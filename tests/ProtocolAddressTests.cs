/*
 * Checks that endpoints convert between System.Net and UdpKit types without changing the address
 * text or port, and that IPv4-mapped IPv6 addresses remap to IPv4 while plain IPv6 addresses do
 * not. A second test checks how IPv4 octets are stored and how endpoints compare.
 */
using System.Net;
using UdpKit;
using Xunit;

public class ProtocolAddressTests
{
	[Theory]
	[InlineData("192.168.1.20", true)]
	[InlineData("2001:db8::7", false)]
	[InlineData("::ffff:10.0.0.5", true)]
	public void AddressRoundTripsThroughSystemNet(string text, bool asIPv4)
	{
		var ip = new IPEndPoint(IPAddress.Parse(text), 24000);
		var ep = UdpEndPoint.ConvertEndPoint(ip);
		Assert.Equal(text, ep.Address.ToString());
		Assert.Equal(ip, UdpEndPoint.ConvertEndPoint(ep, false));

		var remapped = UdpEndPoint.ReMapIPV4MappedIPV6Address(ep);
		Assert.Equal(asIPv4, remapped.Address is UdpIPv4Address);
		// Passing true converts back in IPv6 form, so even a remapped IPv4 address must equal the
		// original address mapped to IPv6.
		Assert.Equal(ip.Address.MapToIPv6(), UdpEndPoint.ConvertEndPoint(remapped, true).Address);
		Assert.Equal(ep, (UdpEndPoint)new EndPointSurrogate((EndPoint)ip));
	}

	[Fact]
	public void IPv4OctetsKeepTheirOrder()
	{
		var ep = new UdpEndPoint(UdpIPv4Address.Parse("10.1.2.3"), 5);
		// Byte3 holds the first written octet, 10, so the octets are stored most significant
		// first.
		Assert.Equal(10, ((UdpIPv4Address)ep.Address).Byte3);
		Assert.Equal(IPAddress.Parse("10.1.2.3"), ((IPEndPoint)(EndPoint)new EndPointSurrogate(ep)).Address);
		Assert.True(ep == new UdpEndPoint(new UdpIPv4Address(10, 1, 2, 3), 5));
		Assert.True(ep.CompareTo(new UdpEndPoint(UdpIPv4Address.Parse("10.1.2.4"), 5)) < 0);
	}
}
