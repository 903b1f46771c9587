namespace Dratavo.SensitiveDataProtection
{
    public interface ISensitiveDataEncryptionService
    {
        byte[] Encrypt(byte[] data, DataKey key);

        byte[] Decrypt(byte[] data, DataKey key);
    }
}
