namespace UdpKit.Encryption
{
    /// <summary>
    /// Interface which contains all methods for a symetric encryptor.
    /// </summary>
		public interface ISymmetricEncryptor : IEncryptor
		{
        /// <summary>
        /// The key, as sent to the other end in the key message.
        /// </summary>
        byte[] Key { get; }
    }
}
