namespace Dratavo.SensitiveDataProtection
{
    public interface IDataKeyService
    {
        /// <summary>
        /// Gets the key to encrypt new data with.
        /// </summary>
        DataKey GetKey();

        /// <summary>
        /// Gets the key that data was encrypted with.
        /// </summary>
        DataKey GetKey(int id);
    }
}
