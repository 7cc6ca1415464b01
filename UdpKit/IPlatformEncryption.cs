/*
 * Lets a platform expose its factory for symmetric encryptors.
 */
using UdpKit.Encryption;

namespace UdpKit
{
	public interface IPlatformEncryption
	{
		ISymmetricEncryptorFactory EncryptorFactory { get; }
	}
}
