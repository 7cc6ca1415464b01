namespace UdpKit.Encryption
{
    /// <summary>
    /// Encrypts or decrypts the first length bytes of a buffer into a new array.
    /// </summary>
    public interface IEncryptor
    {
        byte[] Encrypt(byte[] buffer, int length);
        byte[] Decrypt(byte[] buffer, int length);
    }

    public interface ISymmetricEncryptorFactory
    {
        ISymmetricEncryptor Create();
        ISymmetricEncryptor Create(byte[] key);
    }
}
