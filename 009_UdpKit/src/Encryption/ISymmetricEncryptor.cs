namespace UdpKit.Encryption
{
    /// <summary>
    /// Interface which contains all methods for a symetric encryptor.
    /// </summary>
		public interface ISymmetricEncryptor
		{
        /// <summary>
        /// Decrypts the given buffer.
        /// </summary>
        int Decrypt(byte[] buffer, int bufferlength);
        /// <summary>
        /// Encrypts the given buffer.
        /// </summary>
        int Encrypt(byte[] buffer, int bufferlength);
    }
}
