/*
 * Extends IEncryption for the client side. Enable and Disable toggle encryption, and one Enable
 * overload takes a base64 public key. Decrypt takes a network id and may replace the response
 * context by ref.
 */
using System;

namespace UdpKit.Encryption
{
	public interface IClientEncryption: IEncryption
	{
		bool EncryptionEnabled { get; }

		void Enable();
		void Disable();

		 bool IsPending(Tuple<Guid, Guid> id);
		
		void Enable(string base64PublicKey);

		void ExpireMasterEncryptor();

		IResponseContext ServerCreateResponseContext(IResponseContext responseContext, Guid identifier, Guid networkId);

		int Decrypt(Guid networkId, byte[] buffer, int bufferlength, ref IResponseContext responseContext);
	}
}
