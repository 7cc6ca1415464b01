using System;

namespace UdpKit.Encryption
{
	/// <summary>
	/// The entry point of all UdpKit Encryption. This is the factory interface for a concreate class that implements encryption.
	/// </summary>
	public interface IEncryption
	{
		/// <summary>
		/// Creates an instance of an <see cref="ISymmetricEncryptor" />.
		/// </summary>
		/// <returns>An instance of type <see cref="ISymmetricEncryptor" />.</returns>
		ISymmetricEncryptor CreateEncryptor();
		/// <summary>
		/// Creates an instance of an <see cref="ISymmetricEncryptor" /> that will use the given  <see param="key" />.
		/// </summary>
		/// <returns>An instance of type <see cref="ISymmetricEncryptor" />.</returns>
		ISymmetricEncryptor CreateEncryptor(byte[] key);
		/// <summary>
		/// Creates an instance of an <see cref="IResponseContext" /> that will use an encryptor instance created by the <see param="responseContext" and <see param="identifier" />.
		/// </summary>
		/// <returns>An instance of type <see cref="IResponseContext" />.</returns>
		IResponseContext CreateResponseContext(IResponseContext responseContext, Guid identifier);

		/// <summary>
		/// Decrypts data.
		/// </summary>
		/// <returns>The decrypted data.</returns>
		byte[] Decrypt(byte[] data, int dataLength, out Guid identifier);
	}
}
