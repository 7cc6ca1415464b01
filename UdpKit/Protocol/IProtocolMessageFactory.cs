/*
 * Creates Message subtypes, or Result subtypes from a Query argument.
 */
using UdpKit.Protocol;

namespace UdpKit.Protocol 
{
	public interface IProtocolMessageFactory 
	{
		T CreateMessage <T>() where T : Message;
		T CreateMessage <T>(Query query) where T : Result;
	}
}
